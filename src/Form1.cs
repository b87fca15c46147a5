/*
 * Main window: the start button connects through deviceControl, logs the firmware edition,
 * disables the inputs, copies the rom path and region into fields and runs deviceControl.program
 * on a new thread. Worker output goes through addToConsole, progressUpdate and updateSpeed, which
 * re-run themselves on the UI thread via Invoke and do nothing once app_live is cleared. The
 * form's own connect and program show the device sequence: bootloader speed, exit, working speed,
 * test, then load, erase and write in 256-byte blocks. Of the two rom loaders, loadSegaRom reads
 * bin or interleaved smd files and loadSnesRom reads lorom or hirom images.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using everdrive.MyExeption;
using System.IO.Ports;

namespace everdrive
{
    public partial class Form1 : Form
    {

        private Thread t;
        private Cmd cmd;
        private DeviceControl deviceControl;
        private delegate void consoleDlg(String str);
        private delegate void progressDlg(int percent);
        private delegate void setInterfaceStateDlg(bool state);
        private String app_version = "2.3";
        /// <summary>
        /// Cleared when the form closes; every UI helper checks it before touching controls, and
        /// the block loop in program stops on it.
        /// </summary>
        private bool app_live = true;
        public Form1()
        {
            InitializeComponent();
            
            

            this.Text = this.Text + " " + app_version;
            addToConsole("everdrive program tool v" + app_version + " all (c)2009 Brirera Telteto");
            addToConsole("homepage: http://fenmevel.example");
            // auto is already in the designer's list, so it can be selected before the port names
            // found at this moment are appended; the list is not refreshed later.
            comboBox_port.SelectedItem = "auto";
            comboBox_port.Items.AddRange(SerialPort.GetPortNames());
            // Cmd wraps the same serialPort1, so every open, close and baud change in this form
            // applies to its commands.
            cmd = new Cmd(serialPort1);
            deviceControl = new DeviceControl(this);
            comboBox_region.SelectedItem = "default";
            


        }
        /// <summary>
        /// Matches the designer's 921600 baud; the bootloader is reached at 19200 first and the
        /// port is then reopened at this speed.
        /// </summary>
        private int work_speed = 921600;
        private int bootloader_speed = 19200;
        private void button_start_Click(object sender, EventArgs e)
        {

            addToConsole("-----------------------------------");
           
            try 
            {
                string devName = deviceControl.connect();
                addToConsole("OK: device \"" + devName.Trim() + "\" detecter on " + serialPort1.PortName);
                addToConsole("firmware edition: " + deviceControl.cmd.getFirmwareEdition());
                // Inputs are disabled only after connecting succeeded; on any failure the catch
                // below runs and they stay enabled.
                setInterfaceState(false);
                rom_file_name = textBox_rom.Text;
                sega_region = comboBox_region.Text;
                
                t = new Thread(new ParameterizedThreadStart(deviceControl.program));
                t.Start();
            }
            catch(Exception ex)
            {
                // Closed so that the next start can set the port name; a device that answered
                // the test but not the firmware query leaves it open.
                serialPort1.Close();
                addToConsole("ERROR: "+ex.Message);
            }
        }

        public string SelectedPort { get { return comboBox_port.Text; } }
        /// <summary>
        /// Taken from the rom and region boxes when start is pressed, so that the worker reads no
        /// control.
        /// </summary>
        public string SelectedFileName { get { return rom_file_name; } }
        /// <summary>
        /// Either "default" or the region box text; loadSegaRom patches the header only when it
        /// differs from "default".
        /// </summary>
        public string segaRegion() { return sega_region; }
        private string rom_file_name;
        private string sega_region;

        public void setInterfaceState(bool state)
        {
            if (!app_live) { return; }
            if (InvokeRequired)
            {
                this.Invoke(new setInterfaceStateDlg(setInterfaceState), new object[] { state });
            }
            else
            {
                button_browse.Enabled = state;
                button_start.Enabled = state;
                textBox_rom.Enabled = state;
                comboBox_port.Enabled = state;
                comboBox_region.Enabled = state;
            }
        }

        private void button_browse_Click(object sender, EventArgs e)
        {
            // The dialog result is not checked: after cancel the box receives the dialog's current
            // FileName, which starts as openFileDialog1.
            openFileDialog1.ShowDialog();
            textBox_rom.Text = openFileDialog1.FileName;
        }

        private String connect()
        {
            bool connected = false;
            String devName = "";
            // auto tries each port found now; any other item is used as a port name for a single
            // attempt.
            if(comboBox_port.SelectedItem.Equals("auto"))
            {
                 addToConsole("search device...");
                 String[] ports = SerialPort.GetPortNames();

                for (int i=0; i< ports.Length; i++)
                {
                    // With ports COM1, COM3, COM4, i = 0 gives c_port 2, so COM4 is tried first.
                    int c_port = ports.Length-1-i;//check ports in reverse oreder
                    try
                    {
                        Console.WriteLine("search on port " + ports[c_port] + " total: " + ports.Length);
                        openPort(ports[c_port], bootloader_speed);
              
                        cmd.exitBootLoader();
                        // Closed before reopening because SerialPort refuses a name change while
                        // open; the second open applies the working speed.
                        serialPort1.Close();
               
                        openPort(ports[c_port], work_speed);
                        devName = cmd.testCmd();
                        connected = true;
     
                    }
                    catch (Exception ex)
                    {
                        // The failed port is closed so the next one can be opened, and the next
                        // port is tried after 50 ms.
                        serialPort1.Close();
                        Console.WriteLine("error: " + ex.Message);
                        Thread.Sleep(50);
                        continue;                       
                    }
                    // Reached only when the try finished, so the first port that passes the test
                    // wins.
                    break;
                }
            }
            else
            {
                try
                {
                    addToConsole("connect to " + comboBox_port.SelectedItem + "...");
                    openPort((String)comboBox_port.SelectedItem, bootloader_speed);                    
                    cmd.exitBootLoader();
                    serialPort1.Close();

                    openPort((String)comboBox_port.SelectedItem, work_speed);
                    devName = cmd.testCmd();
                    connected = true;                       
                }
                catch (Exception ex)
                {
                    serialPort1.Close();
                    Console.WriteLine("error: " + ex.Message);                    
                    
                }
            }
            
            if (!connected)
            {
                throw new Exception("device not detected\r\n");
            }           
            return devName;
        }

        private void openPort(String name, int speed)
        {
            serialPort1.BaudRate = speed;            
            serialPort1.PortName = name;            
            serialPort1.Open();
            
        }

        private void richTextBox_messages_TextChanged(object sender, EventArgs e)
        {
          
            richTextBox_messages.ScrollToCaret();
        }

        private void label3_Click(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Worker body: load the rom, erase, then send it block by block. Whatever happens, the
        /// port is closed, progress reset and the inputs re-enabled unless the form is closing.
        /// </summary>
        private void program(object obj)
        {

            long te_start=0;
            long te_time=0;
            long te_elapsed = 0;

            try
            {
                byte[] res = loadRom();
                
                addToConsole("erase flash...");
                cmd.eraseFlash();

                te_start = DateTime.Now.Ticks;
                addToConsole("programming...");
                int i = 0;
                // A block failing with RxError, TxError or a timeout leaves i unchanged, so the
                // same block is sent again. Any other exception, such as a non-OK reply, leaves
                // for the outer catch. Progress uses i before the advance: with 1024 bytes and i =
                // 512 it shows 50.
                while ((i < res.Length)&&(app_live))
                {
                    try
                    {
                        //update progress bar
                        progressUpdate(i * 100 / res.Length);
                        //program block
                        cmd.progBlock(i / MyConnection.RX_TX_BUFF_SIZE, res, i);
                        i += MyConnection.RX_TX_BUFF_SIZE;


                        // Ticks become whole seconds; under one second gives 1, so the division
                        // below never divides by zero.
                        te_elapsed = DateTime.Now.Ticks - te_start;
                        te_elapsed /= TimeSpan.TicksPerSecond;
                        te_elapsed = (te_elapsed == 0) ? 1 : te_elapsed;

                        // KB per second over the whole run: 1048576 bytes after 4 s gives 1048576
                        // / 4 / 1024 = 256, shown only when i is a multiple of 16384, every 64
                        // blocks.
                        te_time = i/te_elapsed/1024;
                        if (i % 16384 == 0)
                        {
                            updateSpeed("" + te_time);
                        }



                    }
                    catch (RxError) { addToConsole("WARNING: rx error"); }
                    catch (TxError) { addToConsole("WARNING: tx error"); }
                    catch (TimeoutException) { addToConsole("WARNING: timeout"); }
                }
                addToConsole("OK: programming done");                

            }
            catch(Exception ex)
            {
                addToConsole("ERROR: "+ex.Message);  
            }
            // Runs after success and after failure, so the next start finds the port closed.
            serialPort1.Close();
            progressUpdate(0);
            if (app_live)
            {
                this.Invoke(new setInterfaceStateDlg(setInterfaceState), new object[] { true });
            }            
        }

        public void updateSpeed(String str)
        {
            if (!app_live) { return; }
            if (textBox_speed.InvokeRequired)
            {
                this.Invoke(new consoleDlg(updateSpeed), new object[] { str });
            }
            else
            {
                textBox_speed.Text = str;
            }
        }

        public void addToConsole(String str)
        {
            if (!app_live) { return; }
            if (richTextBox_messages.InvokeRequired)
            {
                // Calls from the worker move to the UI thread and wait until the text is appended.
                this.Invoke(new consoleDlg(addToConsole), new object[]{str});
            }
            else
            {
                richTextBox_messages.AppendText(str + "\r\n");
            }
        }

        /// <summary>
        /// Reads two big-endian 16-bit values at offset and offset + 2 and is true when the second
        /// is the bitwise complement of the first: 0x12 0x34 0xED 0xCB gives 0x1234 and 0xEDCB ^
        /// 0xFFFF = 0x1234. Four bytes from offset must exist, or the read throws.
        /// </summary>
        private bool crcPoint(byte[] data, int offset)
        {
            ushort crc1;
            ushort crc2;

            crc1 = (ushort)(((data[offset++] & 0xff) << 8) & 0xff00);
            crc1 |= (ushort)((data[offset++] & 0xff) & 0xff);
            crc2 = (ushort)(((data[offset++] & 0xff) << 8) & 0xff00);
            crc2 |= (ushort)((data[offset++] & 0xff) & 0xff);
            crc2 ^= 0xffff;

            if (crc1 == crc2)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private byte[] loadRom()
        {
            return loadSegaRom();
        }

        /// <summary>
        /// Keeps the low 15 bits, shifts the rest left by one and sets bit 15, so each 32 KB bank
        /// lands in the upper half of a 64 KB bank: 0x1234 becomes 0x9234 and 0x8000 becomes
        /// 0x18000.
        /// </summary>
        private int lo2hiromAddr(int addr)
        {
            int flag = 0x8000;
            int tmp=0;
            tmp=addr & 0x7fff;
            addr &= ~0x7fff;
            tmp |= (addr << 1);
            tmp |= flag;

            return tmp;            
        }

        private byte[] loadSnesRom()
        {
            byte[] file = null;
            byte[] res = null;
            System.IO.FileStream fs = new System.IO.FileStream(SelectedFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            file = new byte[fs.Length];
            fs.Read(file, 0, file.Length);
            fs.Close();

            //lorom
            if(crcPoint(file, 0x7fdc))
            {
                // The result is twice the file size because every 32 KB bank fills only half of a
                // 64 KB one.
                addToConsole("rom type: lorom"); 
                res = new byte[file.Length * 2];
                for (int i = 0; i < file.Length; i++) { res[lo2hiromAddr(i)] = file[i]; }
            }
            else if(crcPoint(file, 0x7fdc+512))
            {
                // Same mapping after skipping a 512-byte header at the front of the file.
                addToConsole("rom type: lorom + 512b header");
                res = new byte[(file.Length - 512) * 2];
                for (int i = 0; i < file.Length-512; i++) { res[lo2hiromAddr(i)] = file[i+512]; }
            }
            else if(crcPoint(file, 0xffdc))
            {
                addToConsole("rom type: hirom");
                res = file;
            }
            else if(crcPoint(file, 0xffdc+512))
            {
                addToConsole("rom type: hirom + 512 header");
                res = new byte[file.Length - 512];
                Array.Copy(file, 512, res, 0, res.Length);
                
            }
            else
            {
                throw new Exception("unknown rom format");
            }


            // The cap applies to the mapped result, so a 2097152-byte lorom file doubles to
            // exactly 4194304, the largest allowed.
            if (res.Length > 4194304) { throw new Exception("rom size to big (lorom max = 2097152b, hirom max = 4194304b)"); }
            
            return res;
        }

        private byte[] loadSegaRom()
        {
            try
            {
                int rom_type_bin = 0;
                int rom_type_smd = 1;
                byte[] prog_bin = null;
                int rom_type = rom_type_bin;
                long smd_size = 0;

                System.IO.FileStream fs = new System.IO.FileStream(SelectedFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                // Whole 16 KB blocks after a 512-byte header: a 512 + 524288 byte file gives 32.
                smd_size = (fs.Length - 512) / 16 / 1024;//size in 16kb blocks
                int h1 = fs.ReadByte();
                int h2 = fs.ReadByte();
                int ptr1 = 0;
                int ptr2 = 0;
                byte[] prg = new byte[16 * 1024];
                byte[] buff = new byte[16 * 1024];
                int j = 0;

                

                // The file counts as smd when its first byte equals that block count and its
                // second byte is 3. ReadByte yields at most 255, so files of 256 or more blocks
                // are always read as bin.
                if (h1 == smd_size && h2 == 3)
                {
                    rom_type = rom_type_smd;
                }

                if (rom_type == rom_type_bin)
                {
                    addToConsole("rom type: bin");
                    fs.Position = 0;
                    prog_bin = new byte[fs.Length];
                    fs.Read(prog_bin, 0, prog_bin.Length);
                    fs.Close();
                }
                else
                {
                    addToConsole("rom type: smd");
                    
                    // Bytes beyond the last whole block are dropped, since smd_size was rounded
                    // down.
                    prog_bin = new byte[smd_size * 16 * 1024];
                    fs.Position = 512;
                    for (int i = 0; i < smd_size; i++)
                    {
                        ptr1 = 0;
                        ptr2 = 1;
                        fs.Read(buff, 0, 16 * 1024);
                        
                        // Each block is de-interleaved: the first 8 KB fill the odd offsets and
                        // the second 8 KB the even ones, so buff[0] goes to prg[1], buff[1] to
                        // prg[3] and buff[8192] to prg[0].
                        for (int k = 0; k < 16 * 1024; k++)
                        {
                            if (k < 8 * 1024)
                            {
                                prg[ptr2] = buff[k];
                                ptr2 += 2;
                            }
                            else
                            {
                                prg[ptr1] = buff[k];
                                ptr1 += 2;
                            }
                        }
                        Array.Copy(prg, 0, prog_bin, j, prg.Length);
                        j += prg.Length;
                    }
                    fs.Close();
                    
                }
                //"UEJ" region 00

                if (!segaRegion().Equals("default"))
                {
                    char[] c = segaRegion().ToCharArray();
                    prog_bin[0x1f0] = (byte)c[0];
                    prog_bin[0x1f1] = 0x20;
                    prog_bin[0x1f2] = 0x20;
                    prog_bin[0x1f3] = 0x20;
                }
                
                return prog_bin;
            }
            catch (Exception ex)
            {
                // Every failure, a missing file included, surfaces as "cannot load rom: " plus the
                // original message.
                throw new Exception("cannot load rom: " + ex.Message);
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cleared first so the UI helpers stop, and prepareToClose stops the write loop and
            // closes the port. The sleep gives the worker 100 ms to leave.
            app_live = false;
            deviceControl.prepareToClose();
            Thread.Sleep(100);
            serialPort1.Close();
            t = null;
                        
            try
            {
                this.Dispose();
            }
            catch(Exception)
            {
                Console.WriteLine("Aaaaaaaa");
            }
        }

        public void progressUpdate(int percent)
        {
            if (!app_live) { return; }
            if (progressBar1.InvokeRequired)
            {
                this.Invoke(new progressDlg(progressUpdate), new object[] { percent });
            }
            else
            {
                // Stays within 0 to 99 during the loop and returns to 0 afterwards, inside the
                // bar's default 0 to 100 range.
                progressBar1.Value = percent;
            }
        }


      
    }
}
