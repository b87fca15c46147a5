// Stand-in for the cartridge, for running the program where there is none. It talks over its
// standard input and output, which socat links to a pseudo-terminal that the program opens as
// its serial port (see README). Usage: Cartridge.exe FIRMWARE_EDITION FLASH_FILE
using System;
using System.IO;

namespace everdrive
{
    static class Cartridge
    {
        static int Main(string[] args)
        {
            byte firmware_edition = byte.Parse(args[0]);
            // The flash is kept in a file, so that it can be compared with the ROM written.
            FileStream flash = new FileStream(args[1], FileMode.Create, FileAccess.Write);
            Stream input = new BufferedStream(Console.OpenStandardInput());
            Stream output = Console.OpenStandardOutput();
            byte[] block = new byte[256];
            int b;

            while ((b = input.ReadByte()) >= 0)
            {
                if (b != CmdCode.CMD_NEW_CMD) continue;
                int cmd = input.ReadByte();
                byte reply;
                switch (cmd)
                {
                    case CmdCode.CMD_EXIT_BOOT_LOADER:
                        // Leaves its boot loader without a word; the program's short wait runs out.
                        continue;
                    case CmdCode.CMD_TEST_DEVICE:
                        reply = CmdCode.CMD_OK;
                        break;
                    case CmdCode.CMD_VERSION:
                        reply = firmware_edition;
                        break;
                    case CmdCode.CMD_ERASE:
                        flash.SetLength(0);
                        reply = CmdCode.CMD_OK;
                        break;
                    case CmdCode.CMD_PROG_BLOCK:
                        // No address comes over the wire: each block goes to the next address.
                        for (int got = 0, n; got < block.Length; got += n)
                        {
                            n = input.Read(block, got, block.Length - got);
                            if (n <= 0) return 0;
                        }
                        flash.Write(block, 0, block.Length);
                        flash.Flush();
                        reply = CmdCode.CMD_OK;
                        break;
                    default:
                        // Any other command gets a reply other than CMD_OK.
                        reply = 0;
                        break;
                }
                output.WriteByte(reply);
                output.Flush();
            }
            return 0;
        }
    }
}
