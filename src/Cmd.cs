/*
 * Sends device commands through a MyConnection built on the given port. Each operation sets a read
 * timeout, sends one code and reads one reply byte. Apart from the bootloader exit and the version
 * query, it throws unless the reply is CMD_OK.
 */
using System;
using everdrive.MyExeption;

namespace everdrive
{
    public class Cmd
    {
        /// <summary>
        /// Shares the SerialPort it was given, so opening, closing and baud changes happen outside
        /// this class.
        /// </summary>
        private MyConnection connection;
        /// <summary>
        /// Always CMD_OK (10) after testCmd returns, since any other reply throws first.
        /// </summary>
        public int device_type;

        public Cmd(System.IO.Ports.SerialPort s)
        {
            connection = new MyConnection(s);
        }

        public void exitBootLoader()
        {
            // Every error is swallowed, so a device that does not answer here does not stop the
            // connection attempt.
            connection.ReadTimeout = 30;
            try
            {
                connection.txCmd(CmdCode.CMD_EXIT_BOOT_LOADER);
                connection.rxCmd();
            }
            catch (Exception) { }
        }

        public string testCmd()
        {
            String devName = "?";
            connection.ReadTimeout = 100;
            connection.txCmd(CmdCode.CMD_TEST_DEVICE);
            connection.rxCmd();
            if (connection.LastRxCmd != CmdCode.CMD_OK)
            {
                throw new Exception("unexcepted cmd: " + connection.LastRxCmd);
            }
            devName = "everdrive cartridge";
            device_type = connection.LastRxCmd;
            return devName;
        }

        public int getFirmwareEdition()
        {
            // Reuses the last timeout set; the reply byte itself is the edition.
            connection.txCmd(CmdCode.CMD_VERSION);
            connection.rxCmd();
            return connection.LastRxCmd;
        }


        public void progBlock(int block_idx, byte[] res, int offset) 
        {
            connection.ReadTimeout = 10000;
            // res needs RX_TX_BUFF_SIZE bytes from offset, or the copy throws before anything is
            // sent.
            connection.write(res, offset, MyConnection.RX_TX_BUFF_SIZE);
            connection.txCmd(CmdCode.CMD_PROG_BLOCK);
            connection.rxCmd();

            if (connection.LastRxCmd != CmdCode.CMD_OK) 
            {
                throw new Exception("unexcepted cmd: " + connection.LastRxCmd);
            }
        }

        public void eraseFlash()
        {
            // 200 s, as the one reply comes only after the whole erase.
            connection.ReadTimeout = 200000;
            connection.txCmd(CmdCode.CMD_ERASE);
            connection.rxCmd();
            if (connection.LastRxCmd != CmdCode.CMD_OK)
            {
                throw new Exception("unexcepted cmd: " + connection.LastRxCmd);
            }
        }

        private string byteToStr(byte[] buff)
        {
            char[] str = new char[buff.Length];

            for (int i=0; i < buff.Length; i++)
            {
                str[i] = (char)buff[i];
            }

            return new String(str);
        }

        private string byteToStr(byte[] buff, int offset, int len)
        {
            char[] str = new char[len];

            for (int i = 0; i < len; i++)
            {
                str[i] = (char)buff[i + offset];
            }

            return new String(str);
        }

    }
}
