/*
 * Frames commands on a SerialPort: bytes queued with write wait in tx_buff until the next txCmd.
 * txCmd sends the two-byte header, then the queued bytes, then empties the queue, and rxCmd reads
 * one reply byte that LastRxCmd returns. Callers queue data, call txCmd, then rxCmd.
 */
using System;
using System.IO.Ports;

namespace everdrive
{
    public class MyConnection
    {
        public const int RX_TX_BUFF_SIZE = 256;

        private byte[] tx_header;
        private byte[] rx_buff;
        private byte[] tx_buff;
        private int tx_len;
        private int rx_cmd;
        private SerialPort port;

        public MyConnection(System.IO.Ports.SerialPort s)
        {
            port = s;
            // At most 2048 bytes can be queued between commands; more makes write throw.
            rx_buff = new byte[1024*2];
            tx_buff = new byte[1024*2];
            tx_header = new byte[2];
        }

        public void txCmd(byte cmd)
        {
            tx_header[0] = CmdCode.CMD_NEW_CMD;
            tx_header[1] = cmd;
            port.Write(tx_header, 0, tx_header.Length);
            port.Write(tx_buff, 0, tx_len);
            // Reset so the next command does not resend this data.
            tx_len = 0;
        }

        public void rxCmd()
        {
            try
            {
                this.rx_cmd = (byte)port.ReadByte();

            }
            catch(TimeoutException ex) //throws TimeoutException
            {
                System.Threading.Thread.Sleep(200);
                throw ex;
            } 
        }

        public void write(byte data)
        {
            tx_buff[tx_len++] = data;
        }

        public int LastRxCmd
        {
            get { return rx_cmd; }
        }

        public void write(byte[] buff, int offset, int len)
        {
            Array.Copy(buff, offset, this.tx_buff, tx_len, len);
            tx_len += len;
        }

        public int ReadTimeout
        {
            get { return port.ReadTimeout; }
            set { port.ReadTimeout = value; }
        }
    }
}
