/*
 * Writes byte images to a per-test directory and loads them through Rom with a region, checking
 * its Type, Binary and Name and the messages it throws. Image gives the filler, Snes stamps a
 * checksum pair into it, and LoromInHiromBanks builds the layout a lorom is expected to take.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace everdrive
{
    /// <summary>
    /// The loader's rules, through Rom as DeviceControl.program uses it.
    /// </summary>
    public class RomTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Bytes under 128, so that no pair of words reads as a checksum by chance, in a run that no
        /// 32 KB bank repeats.
        /// </summary>
        internal static byte[] Image(int size)
        {
            byte[] image = new byte[size];
            // Values run 0 to 126 with period 127, which does not divide 32768: byte 0x8000 is
            // 32768 % 127 = 2, not 0.
            for (int i = 0; i < size; i++) image[i] = (byte)(i % 127);
            return image;
        }

        /// <summary>
        /// A SNES image with its checksum complement and checksum at the given offset.
        /// </summary>
        static byte[] Snes(int size, int checksumAt)
        {
            byte[] image = Image(size);
            // Read either way round, the two words sum to 0xffff, so they form a matching checksum
            // complement and checksum.
            new byte[] { 0xed, 0xcb, 0x12, 0x34 }.CopyTo(image, checksumAt);
            return image;
        }

        Rom Load(byte[] file, string region = "default")
        {
            string path = Path.Combine(dir, "rom");
            File.WriteAllBytes(path, file);
            return new Rom(path, region);
        }

        static byte[] Skip(byte[] file, int count)
        {
            byte[] rest = new byte[file.Length - count];
            Array.Copy(file, count, rest, 0, rest.Length);
            return rest;
        }

        static byte[] LoromInHiromBanks(byte[] lorom)
        {
            // Twice the size because each 32 KB bank fills only the upper half of a 64 KB bank,
            // and the lower half stays zero.
            byte[] mapped = new byte[lorom.Length * 2];
            for (int bank = 0; bank < lorom.Length / 0x8000; bank++)
            {
                // Bank 1, for example, goes from 0x8000 to 0x18000.
                Array.Copy(lorom, bank * 0x8000, mapped, bank * 0x10000 + 0x8000, 0x8000);
            }
            return mapped;
        }

        [Theory]
        [InlineData(0, "SNES lorom")]
        [InlineData(512, "SNES lorom + 512b header")]
        public void LoromIsMovedToTheUpperHalfOfEachBank(int header, string type)
        {
            // The 512-byte header shifts the checksum to 0x7fdc + header.
            byte[] file = Snes(256 * 1024 + header, 0x7fdc + header);

            // Region E leaves a SNES image untouched, since the expected bytes are only the mapped
            // copy.
            Rom rom = Load(file, "E");

            Assert.Equal(type, rom.Type);
            Assert.Equal(LoromInHiromBanks(Skip(file, header)), rom.Binary);
        }

        [Theory]
        [InlineData(0, "SNES hirom")]
        [InlineData(512, "SNES hirom + 512 header")]
        public void HiromIsKeptWithoutItsHeader(int header, string type)
        {
            // A hirom checksum sits at 0xffdc, one 32 KB bank higher than a lorom's.
            byte[] file = Snes(128 * 1024 + header, 0xffdc + header);

            Rom rom = Load(file);

            Assert.Equal(type, rom.Type);
            Assert.Equal(Skip(file, header), rom.Binary);
        }

        [Fact]
        public void LoromOverFourMegabytesOnceMappedIsRefused()
        {
            // 2 MB + 32 KB is 65 lorom banks, which map to 4 MB + 64 KB.
            Exception e = Assert.ThrowsAny<Exception>(() => Load(Snes(2 * 1024 * 1024 + 0x8000, 0x7fdc)));
            Assert.StartsWith("rom size to big", e.Message);
        }

        [Fact]
        public void SegaBinIsKeptAsItIs()
        {
            byte[] file = Image(64 * 1024);

            Rom rom = Load(file);

            Assert.Equal("SEGA bin", rom.Type);
            Assert.Equal(file, rom.Binary);
        }

        [Fact]
        public void SmdBlocksAreInterleavedFromTheirOddAndEvenHalves()
        {
            byte[] file = Image(512 + 2 * 16384);
            // With these two header bytes the file loads as SEGA smd.
            file[0] = 2;
            file[1] = 3;
            byte[] expected = new byte[2 * 16384];
            for (int block = 0; block < 2; block++)
            {
                for (int k = 0; k < 8192; k++)
                {
                    // In each 16 KB block the first 8 KB supplies the odd bytes and the second 8
                    // KB the even ones: expected[1] is file[512] and expected[0] is file[512 +
                    // 8192].
                    expected[block * 16384 + 2 * k + 1] = file[512 + block * 16384 + k];
                    expected[block * 16384 + 2 * k] = file[512 + block * 16384 + 8192 + k];
                }
            }

            Rom rom = Load(file);

            Assert.Equal("SEGA smd", rom.Type);
            Assert.Equal(expected, rom.Binary);
        }

        [Fact]
        public void SegaRegionIsWrittenAt0x1f0()
        {
            byte[] expected = Image(64 * 1024);
            // The region letter is followed by three spaces; with region default the image is kept
            // as it is.
            new byte[] { (byte)'U', 0x20, 0x20, 0x20 }.CopyTo(expected, 0x1f0);

            Assert.Equal(expected, Load(Image(64 * 1024), "U").Binary);
        }

        [Fact]
        public void ZipLoadsItsFirstRomEntry()
        {
            byte[] game = Image(64 * 1024);
            string path = Path.Combine(dir, "roms.zip");
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                foreach (string name in new[] { "readme.txt", "game.bin", "other.smd" })
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    // The readme gets only 100 bytes; game.bin must be picked over it and over the
                    // later other.smd.
                    zip.Write(game, 0, name == "readme.txt" ? 100 : game.Length);
                }
            }

            Rom rom = new Rom(path, "default");

            Assert.Equal("game.bin", rom.Name);
            Assert.Equal(game, rom.Binary);
        }

        [Fact]
        public void ZipWithoutRomEntryIsLoadedAsAPlainFile()
        {
            string path = Path.Combine(dir, "readme.zip");
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                // The entry holds no data, so loading gives the same too-small message as a short
                // plain file.
                zip.PutNextEntry(new ZipEntry("readme.txt"));
            }

            Exception e = Assert.ThrowsAny<Exception>(() => new Rom(path, "default"));
            Assert.Equal("can not load rom: file size to small", e.Message);
        }

        [Fact]
        public void FileUnder16KbIsRefused()
        {
            // 16383 bytes, one short of the 16 KB minimum.
            Exception e = Assert.ThrowsAny<Exception>(() => Load(Image(16 * 1024 - 1)));
            Assert.Equal("can not load rom: file size to small", e.Message);
        }
    }
}
