/*
 * Loads a cartridge image from a zip archive or a plain file, detects whether it is a SNES or Sega
 * image, and converts it to the byte layout returned by Binary. The constructor tries the archive
 * first and reads the whole file when no entry was accepted; both paths pass raw bytes to loadRom,
 * which tries the SNES checks and falls back to the Sega path on RomFormatException. Detection
 * also sets Type and Platform, and Sega images may get a region byte patched.
 */
namespace everdrive
{
    using System;
    using ICSharpCode.SharpZipLib.Zip;
    using System.IO;
    public class RomFormatException : Exception
    {
        public RomFormatException(string mess) : base(mess)
        {
        }
    }
    public class RxError : Exception
    {
        public RxError(string mess) : base(mess)
        {
        }
    }
    public class TxError : Exception
    {
        public TxError(string mess) : base(mess)
        {
        }
    }
    class Rom
    {
        public const int PLATFORM_UNKNOWN = -1;
        public const int PLATFORM_SEGA = 1;
        public const int PLATFORM_SNES = 2;

        public byte[] Binary { get { return rom_binary; } }
        private byte[] rom_binary = null;
        public string Region { get { return rom_region; } }
        public string Type { get { return rom_type_str; } }
        public string Name { get { return rom_name; } }
        public int Platform { get { return platform; } }

        private int platform = PLATFORM_UNKNOWN;
        private string rom_name = "no name";
        private string rom_region = "default";
        private string rom_type_str = "unknown";
        /// <summary>
        /// An 8 MB limit applied to both a plain file and a zip entry before they are read.
        /// </summary>
        private int max_rom_size = 8 * 1024 * 1024;

        public Rom(string filename, string region)
        {
            try
            {
                loadFromZip(filename, region);
                // rom_binary stays null when the file is not a usable archive or no entry passed.
                if(rom_binary == null) loadFromFile(filename, region);
            }
            catch (RomFormatException e)
            {
                // Only RomFormatException is rewrapped; file errors and the SNES size error pass
                // out unchanged.
                throw new Exception("can not load rom: " + e.Message);
            }
        }
        private void loadFromFile(string filename, string region)
        {
            byte[] rom = null;
            FileStream rom_file = new FileStream(filename, FileMode.Open, FileAccess.Read);
            try
            {
                if (rom_file.Length > max_rom_size) throw new RomFormatException("file to big");
                rom = new byte[rom_file.Length];
                rom_file.Read(rom, 0, rom.Length);
            }
            finally
            {
                rom_file.Close();
            }
            rom_binary = loadRom(rom);
            rom_name = filename;
            rom_file.Close();
        }
        private void loadFromZip(string filename, string region)
        {
            // Set here, before any archive check, so the plain-file fallback also sees the
            // requested region.
            rom_region = region;
            FileStream fStr = File.OpenRead(filename);
            byte[] bBuffer = null;
            ZipInputStream zipStream = new ZipInputStream(fStr);
            ZipEntry theEntry = null;
            try
            {
                // Only the first ten entries are examined. A read failure or the end of the archive
                // ends the scan with rom_binary still null, so the constructor then loads the file
                // directly.
                for (int i = 0; i < 10; ++i)
                {
                    try
                    {
                        theEntry = zipStream.GetNextEntry();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    if (theEntry == null) break;
                    try
                    {
                        // Entries are matched by substring of the entry's string form, so any name
                        // containing one of these extensions qualifies.
                        if (!theEntry.ToString().Contains(".bin")
                        && !theEntry.ToString().Contains(".smd")
                        && !theEntry.ToString().Contains(".gen")
                        && !theEntry.ToString().Contains(".smc")) continue;
                        if (zipStream.Length > max_rom_size) continue;
                        bBuffer = new byte[zipStream.Length];
                        zipStream.Read(bBuffer, 0, bBuffer.Length);
                        rom_binary = loadRom(bBuffer);
                    }
                    catch(RomFormatException)
                    {
                        // An entry in no known format is skipped and the scan goes on with
                        // rom_binary unassigned, since loadRom threw.
                        continue;
                    }
                    rom_name = theEntry.ToString();
                    break;
                }
            }
            finally
            {
                zipStream.Close();
                fStr.Close();
            }
        }
        /// <summary>
        /// SNES is tried first; only its RomFormatException leads to the Sega path, whose errors
        /// propagate to the caller.
        /// </summary>
        private byte[] loadRom(byte[] res)
        {
            try
            {
                return loadSnesRom(res);
            }
            catch (RomFormatException)
            {
                return loadSegaRom(res);
            }

        }

        /// <summary>
        /// Maps a LoROM offset into HiROM layout: the low 15 bits stay, the bank bits move up one
        /// place and bit 15 is set, so each 32 KB bank fills the upper half of a 64 KB bank. E.g.
        /// 0x8123 gives 0x0123 | 0x10000 | 0x8000 = 0x18123, and 0 gives 0x8000.
        /// </summary>
        private int lo2hiromAddr(int addr)
        {
            int lo2hi_ovl = 0x8000;
            int hi_addr = addr & 0x7fff;
            addr &= ~0x7fff;
            hi_addr |= addr << 1;
            hi_addr |= lo2hi_ovl;

            return hi_addr;
        }

        private byte[] loadSnesRom(byte[] rom)
        {

            byte[] res = null;
            

            // Below 128 KB the image cannot be SNES, which lets loadRom fall through to the Sega
            // checks.
            if (rom.Length < 128 * 1024) throw new RomFormatException("file size to small");


            // Four header positions are checked; 0x81dc and 0x101dc are 0x7fdc and 0xffdc shifted
            // by a 512-byte leading header, which those branches strip.
            if (crcPoint(rom, 0x7fdc))
            {
                rom_type_str = "SNES lorom";
                // Output is twice the input because each 32 KB input bank occupies only the upper
                // half of a 64 KB output bank.
                res = new byte[rom.Length * 2];
                for (int i = 0; i < rom.Length; ++i)
                {
                    res[lo2hiromAddr(i)] = rom[i];
                }
                
            }
            else if (crcPoint(rom, 0x81dc))
            {
                rom_type_str = "SNES lorom + 512b header";
                res = new byte[(rom.Length - 512) * 2];
                for (int i = 0; i < rom.Length - 512; ++i)
                {
                    res[lo2hiromAddr(i)] = rom[i + 512];
                }

            }
            else if (crcPoint(rom, 0xffdc))
            {
                rom_type_str = "SNES hirom";
                res = rom;
            }
            else if (crcPoint(rom, 0x101dc))
            {
                rom_type_str = "SNES hirom + 512 header";
                res = new byte[rom.Length - 512];
                Array.Copy(rom, 512, res, 0, res.Length);
            }
            else
            {
                throw new RomFormatException("unknown rom format");
            }

            // Applied after conversion, so a LoROM source above 2 MB fails here; this plain
            // Exception does not trigger the Sega fallback.
            if (res.Length > 4 * 1024 * 1024) throw new Exception("rom size to big (lorom max = 2097152b, hirom max = 4194304b)");

            platform = PLATFORM_SNES;
            return res;
        }


        private byte[] loadSegaRom(byte[] rom_src)
        {

            if (rom_src.Length < 16 * 1024) throw new RomFormatException("file size to small");
            byte[] res = null;
            int GENESIS_ROM = 0;
            int SEGA_ROM_SMD = 1;
            int ROM_MODE = GENESIS_ROM;
            long SMD_SIZE = 0;            
            // Number of whole 16 KB blocks after a 512-byte header; e.g. a file of 512 + 1048576
            // bytes gives 64.
            SMD_SIZE = ((rom_src.Length - 512) / 16384);
            // The image counts as SMD when its first byte equals that block count and its second
            // is 0x03; otherwise it is used unchanged as a bin image.
            int flag_1 = rom_src[0] & 0xff;
            int flag_2 = rom_src[1] & 0xff;
            int even = 0;
            int odd = 0;
            byte[] rom_swapped = new byte[16384];
            byte[] block_1 = new byte[16384];

            int pos = 0;

            /* Check for SMD */
            if ((flag_1 == SMD_SIZE) && (flag_2 == 0x03)) ROM_MODE = SEGA_ROM_SMD;

            /* Unswap SMD roms */
            if (ROM_MODE == GENESIS_ROM)
            {
                rom_type_str = "SEGA bin";
                res = rom_src;

            }
            else if (ROM_MODE == SEGA_ROM_SMD)
            {
                rom_type_str = "SEGA smd";
                res = new byte[SMD_SIZE * 16384];
                // Each 16 KB block is de-interleaved: its first 8 KB fill the odd output bytes and
                // its second 8 KB the even ones, e.g. block byte 0 goes to output 1 and byte 8192
                // to output 0. Bytes past the last whole block are dropped.
                for (int j = 0; j < SMD_SIZE; j++)
                {
                    even = 0;
                    odd = 1;
                    /* For every 2-byte interval, swap data */

                    Array.Copy(rom_src, 16384 * j + 512, block_1, 0, 16384);

                    for (long i = 0; i < 16384; i++)
                    {
                        if (i < 8192)
                        {
                            rom_swapped[odd] = block_1[i];
                            odd += 2;
                        }
                        else
                        {
                            rom_swapped[even] = block_1[i];
                            even += 2;
                        }
                    }
                    Array.Copy(rom_swapped, 0, res, pos, rom_swapped.Length);
                    pos += rom_swapped.Length;
                }
            }
            else
            {
                throw new RomFormatException("unknown rom format");
            }

            // For a non-default region its first character is written at 0x1F0 and spaces at 0x1F1
            // to 0x1F3; for bin images res is the input array itself.
            if (!rom_region.Equals("default"))
            {
                char[] reg = rom_region.ToCharArray();
                
                res[0x1F0] = (byte)reg[0];
                res[0x1F1] = (byte)' ';
                res[0x1F2] = (byte)' ';
                res[0x1F3] = (byte)' ';                
            }


            platform = PLATFORM_SEGA;
            return res;
        }

        /// <summary>
        /// Reads two 16-bit values, high byte first, at offset and offset+2, and matches when the
        /// second, inverted, equals the first; e.g. 0x1234 followed by 0xEDCB passes.
        /// </summary>
        bool crcPoint(byte[] data, int offset)
        {
            ushort crc_dat, crc_chk;
            crc_chk = (ushort)((data[offset++] & 0xff) << 8);
            crc_chk |= (ushort)((data[offset++]) & 0xff);
            crc_dat = (ushort)((data[offset++] & 0xff) << 8);
            crc_dat |= (ushort)((data[offset++]) & 0xff);
            crc_dat ^= 0xffff;
            if (crc_dat == crc_chk) return true;
            return false;
        }
    }
}
