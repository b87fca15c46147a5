using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace everdrive
{
    /// <summary>
    /// Drives the main window as a user would, with the stand-in cartridge behind a pseudo-terminal
    /// linked as a serial port. Run under stubs/attach, which preloads the modem-line stand-in.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Every test links this same path, so two tests at once would clash; the assembly
        /// attribute above keeps them one at a time.
        /// </summary>
        const string Port = "/dev/ttyUSB0";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own directory, ROM and
        /// flash file.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly Form1 form = new Form1();
        Process link;

        public Form1Tests()
        {
            form.Show();
        }

        public void Dispose()
        {
            if (!form.IsDisposed) form.Close();
            // Stays null in tests that never attach a peer.
            if (link != null)
            {
                // socat removes the link when it is ended gently.
                Process.Start("kill", link.Id.ToString()).WaitForExit();
                // Waiting here means the link is gone before the next test creates it again.
                link.WaitForExit();
            }
            Directory.Delete(dir, true);
        }

        string Flash { get { return Path.Combine(dir, "flash.bin"); } }
        string Messages { get { return form.Controls["richTextBox_messages"].Text; } }
        Control StartButton { get { return form.Controls["button_start"]; } }

        void Attach(string peer)
        {
            // The raw, echo-free pseudo-terminal passes bytes through unchanged, and the wait
            // below polls every 50 ms until the link exists, so the form can find the port.
            link = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " " + peer) { UseShellExecute = false });
            while (!File.Exists(Port)) Thread.Sleep(50);
        }

        void AttachCartridge()
        {
            string cartridge = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cartridge.exe");
            // Edition 7 is what the programming test expects to read back in the messages.
            Attach("EXEC:\"mono " + cartridge + " 7 " + Flash + "\"");
        }

        string WriteRom(int size)
        {
            string path = Path.Combine(dir, "rom.bin");
            File.WriteAllBytes(path, RomTests.Image(size));
            return path;
        }

        void Start(string rom, string port)
        {
            form.Controls["textBox_rom"].Text = rom;
            form.Controls["comboBox_port"].Text = port;
            ((Button)StartButton).PerformClick();
        }

        /// <summary>
        /// The test thread owns the form, so handlers and whatever the worker asks of the UI only
        /// run while this loop calls DoEvents; it fails after 60 seconds.
        /// </summary>
        static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void OpensWithIconAndGreeting()
        {
            Assert.True(form.Visible);
            Assert.NotNull(form.Icon);
            Assert.StartsWith("everdrive program tool v2.3", Messages);
            Assert.Contains("homepage: ", Messages);
        }

        [Fact]
        public void StartProgramsTheRomIntoTheCartridgeFoundOnAuto()
        {
            AttachCartridge();
            string rom = WriteRom(512 * 1024);

            Start(rom, "auto");
            // Checked straight after the click, before any pumping, while the work is still under
            // way.
            Assert.False(form.comboBox_region.Enabled);
            PumpUntil(() => StartButton.Enabled);

            Assert.Equal(File.ReadAllBytes(rom), File.ReadAllBytes(Flash));
            Assert.Contains("OK: device \"everdrive cartridge\" detecter on " + Port, Messages);
            Assert.Contains("firmware edition: 7", Messages);
            Assert.Contains("rom type: SEGA bin", Messages);
            Assert.EndsWith("OK: programming done\n", Messages.Replace("\r", ""));
        }

        [Fact]
        public void PortWhereNothingAnswersIsReportedAndControlsStayUsable()
        {
            // The peer reads nothing and answers nothing. The assertions follow Start with no
            // pumping, so the failed detection is reported within the click itself.
            Attach("EXEC:\"sleep 30\"");

            Start(WriteRom(64 * 1024), Port);

            Assert.Contains("ERROR: device not detected", Messages);
            Assert.True(StartButton.Enabled);
            Assert.True(form.Controls["comboBox_port"].Enabled);
        }

        [Fact]
        public void ClosingWhileWritingStopsTheWriteLoop()
        {
            AttachCartridge();
            Start(WriteRom(4 * 1024 * 1024), Port);
            // The private worker field is read by reflection so its end can be awaited after the
            // form closes.
            Thread worker = (Thread)typeof(Form1).GetField("t", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            // A 4 MB ROM takes 16384 blocks of 256 bytes; waiting for 64 KB makes the close land
            // mid-write.
            PumpUntil(() => File.Exists(Flash) && new FileInfo(Flash).Length >= 64 * 1024);

            form.Close();

            // The message loop goes on until it has handled what the worker asked of it.
            PumpUntil(() => !worker.IsAlive);
            long written = new FileInfo(Flash).Length;
            // If the loop still ran, the file would grow during this pause.
            Thread.Sleep(500);
            Assert.Equal(written, new FileInfo(Flash).Length);
            Assert.True(written < 4 * 1024 * 1024);
        }
    }
}
