/*
 * Drives a device over the form's serial port: connect moves it from a slow bootloader link to a
 * fast working link and returns the name its test command reports, and program loads a ROM image,
 * erases flash and writes it block by block while reporting progress and speed. Cmd shares the
 * same SerialPort, and program relies on the port that connect leaves open at the working speed.
 * prepareToClose clears the live flag so a running program loop stops and stays quiet.
 */
namespace everdrive
{
    using System.IO.Ports;
    using System;
    using System.Threading;
    public class DeviceControl
    {
        private Form1 main_form;
        private SerialPort serialPort1;
        public Cmd cmd;
        private int work_speed = 921600;
        private int bootloader_speed = 19200;
        /// <summary>
        /// Cleared by prepareToClose; program checks it to stop sending blocks and to skip console
        /// and interface updates.
        /// </summary>
        private bool live = true;

        public void prepareToClose()
        {
            // Cleared before closing, so the exception the closed port raises in program is not
            // reported to the form; exceptions from Close are swallowed.
            live = false;
            try
            {
                serialPort1.Close();
            }
            catch(Exception){}
        }

        public DeviceControl(Form1 main)
        {
            serialPort1 = main.serialPort1;
            main_form = main;
            // Cmd gets the same SerialPort object, so port and baud changes made by openPort apply
            // to its commands.
            cmd = new Cmd(serialPort1);
        }

        public string connect()
        {
            bool connected = false;
            string devName = "";
            if(main_form.SelectedPort.Equals("auto"))
            {
                main_form.addToConsole("search device...");
                string[] ports = SerialPort.GetPortNames();
                // Ports are tried from the last name to the first; the first port where both the
                // bootloader exit and the test command succeed wins, and any failure closes the
                // port, waits 50 ms and moves on.
                for(int i = ports.Length-1; i >= 0; --i)
                {
                    try
                    {
                        Console.WriteLine("search on port " + ports[i] + " total: " + ports.Length);
                        // The device is addressed at 19200 baud to leave its bootloader, then the
                        // port is reopened at 921600 baud for normal commands.
                        openPort(ports[i], bootloader_speed);
                        cmd.exitBootLoader();
                        serialPort1.Close();
                        openPort(ports[i], work_speed);
                        devName = cmd.testCmd();
                        connected = true;
                    }
                    catch (Exception e)
                    {
                        serialPort1.Close();
                        Console.WriteLine("error: "+e.Message);
                        Thread.Sleep(50);
                        continue;
                    }
                    break;
                }
            }
            else
            {
                try
                {
                    main_form.addToConsole("connect to " + main_form.SelectedPort + "...");
                    openPort(main_form.SelectedPort, bootloader_speed);
                    cmd.exitBootLoader();
                    serialPort1.Close();
                    openPort(main_form.SelectedPort, work_speed);
                    devName = cmd.testCmd();
                    connected = true;
                }
                catch (Exception e)
                {
                    serialPort1.Close();
                    Console.WriteLine("error: " + e.Message);
                }
            }

            // Reached when every port failed, no port was listed, or the chosen port failed.
            if (!connected) throw new Exception("device not detected\r\n");

            return devName;
        }

        private void openPort(string name, int speed)
        {
            serialPort1.BaudRate = speed;
            serialPort1.PortName = name;
            serialPort1.Open();
        }
        
        public void program(object obj)
        {
            long start_time = 0;
            long speed = 0;
            long elapsed = 0;
            try
            {
                Rom rom = new Rom(main_form.SelectedFileName, main_form.segaRegion());
                byte[] romData = rom.Binary;

                main_form.addToConsole("rom type: " + rom.Type);
                main_form.addToConsole("rom file: " + rom.Name);
                main_form.addToConsole("rom size: " + romData.Length / 1024 + "kb");

                main_form.addToConsole("erase flash...");
                cmd.eraseFlash();

                start_time = DateTime.Now.Ticks;
                main_form.addToConsole("programming...");
                // i only advances after progBlock returns, so after an rx, tx or timeout error the
                // same block is sent again; the loop ends when all data is sent or live is
                // cleared.
                for (int i = 0; i < romData.Length && live; )
                {
                    try
                    {
                        main_form.progressUpdate(i * 100 / romData.Length);
                        // The block number is the byte offset divided by the buffer size, e.g.
                        // offset 2*RX_TX_BUFF_SIZE sends block 2.
                        cmd.progBlock(i / MyConnection.RX_TX_BUFF_SIZE, romData, i);
                        i += MyConnection.RX_TX_BUFF_SIZE;
                        elapsed = DateTime.Now.Ticks - start_time;
                        elapsed /= TimeSpan.TicksPerSecond;
                        // Whole seconds are clamped to at least 1 to avoid dividing by zero; e.g.
                        // 65536 bytes after 2 s gives 65536/2/1024 = 32 KB/s.
                        elapsed = (elapsed == 0) ? 1 : elapsed;
                        speed = i / elapsed / 1024;
                        if(i % (16 * 1024) == 0)
                        {
                            main_form.updateSpeed("" + speed);
                        }
                    }
                    catch (RxError)
                    {
                        main_form.addToConsole("WARNING: rx error");
                    }
                    catch (TxError)
                    {
                        main_form.addToConsole("WARNING: tx error");
                    }
                    catch (TimeoutException)
                    {
                        main_form.addToConsole("WARNING: timeout");
                    }

                }
                main_form.addToConsole("OK: programming done");
            }
            catch (Exception e)
            {
                if (live)
                {
                    main_form.addToConsole("ERROR: " + e.Message);
                }
            }

            // Skipped while closing, so nothing touches the port or the form; otherwise the port
            // is released and the interface re-enabled.
            if (live)
            {
                serialPort1.Close();
                main_form.progressUpdate(0);                
                main_form.setInterfaceState(true);
            }
        }
    }
}
