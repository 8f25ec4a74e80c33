using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BRARITOR;
using Xunit;

// Windows Forms controls are not thread-safe, and the tests share the settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RovControl.Tests
{
    public class MainWindowTests
    {
        internal const string ZeroCommand = "00100000 01000000 01100000 10000000 10100000 11000000 11100000";

        [Fact]
        public void WindowOpensWithTheDiagramAndSaysWhatIsMissing()
        {
            using (MainWindow window = Open(null, "COM1"))
            {
                Image diagram = ((PictureBox)window.Controls["rovImageBox"]).Image;
                Assert.Equal(new Size(420, 520), diagram.Size);
                Assert.Equal("No Kinect connected", Text(window, "kinectTextBox"));
                Assert.Equal("The port 'COM1' does not exist", Text(window, "sendingTextBox"));
            }
        }

        [Fact]
        public void StartUpCommandReachesTheVehicleOnce()
        {
            using (VehicleLine line = new VehicleLine())
            {
                using (MainWindow window = Open(null, line.Port))
                {
                    Assert.Equal(ZeroCommand, Sent(window));
                    Assert.EndsWith("\n\n20 40 60 80 A0 C0 E0\n", Text(window, "sendingTextBox"));
                }
                Assert.Equal(ZeroCommand.Replace(" ", ""), line.Received());
            }
        }

        [Fact]
        public void HandsAreScaledMixedAndEncoded()
        {
            using (MainWindow window = Open(null, "COM1"))
            {
                // -9 steps to -5 and 4 falls in the dead zone; the right hand is off, the left hand
                // lifts T5 and lowers T6.
                window.SendToBubbleBee(true, false, 4, -9, 0, 10, 10, 10);
                Assert.Equal("00100000 01000000 01100000 10000000 10100101 11010101 11100000", Sent(window));

                // Mixed -10, 10, 20, 0: 20 is clamped to 15, fields 2 to 4 go out as -15, 0 and
                // -10, and the right hand's y is ignored while the left hand is on.
                window.SendToBubbleBee(true, true, 5, 0, 0, 10, -20, 5);
                Assert.Equal("00111010 01011111 01100000 10011010 10100000 11000000 11100000", Sent(window));

                // With the left hand off, its values are ignored and the right hand's y drives T5
                // and T6 alike.
                window.SendToBubbleBee(false, true, 9, 9, 9, 0, -7, 0);
                Assert.Equal("00100000 01000000 01100000 10000000 10100101 11000101 11100000", Sent(window));
            }
        }

        /// <summary>
        /// Opens the main window as Program does, with the given recording and port.
        /// </summary>
        internal static MainWindow Open(string recording, string port)
        {
            Environment.SetEnvironmentVariable("KINECT_RECORDING", recording);
            BRARITOR.Properties.Settings.Default["PortName"] = port;
            MainWindow window = new MainWindow();
            window.Show();
            return window;
        }

        internal static string Text(MainWindow window, string box)
        {
            return window.Controls[box].Text;
        }

        /// <summary>
        /// The seven fields that the sending box shows, separated by spaces.
        /// </summary>
        internal static string Sent(MainWindow window)
        {
            return String.Join(" ", Text(window, "sendingTextBox").Split('\n')
                .Where(l => l.Contains("=")).Select(l => l.Substring(l.IndexOf('=') + 1)));
        }
    }

    /// <summary>
    /// The vehicle's end of the serial line: socat makes a pty for the program and prints what
    /// arrives on it.
    /// </summary>
    sealed class VehicleLine : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly Process socat;
        readonly Task<string> received;

        public string Port { get { return Path.Combine(folder, "rov"); } }

        public VehicleLine()
        {
            Directory.CreateDirectory(folder);
            ProcessStartInfo start = new ProcessStartInfo("socat", "-u pty,raw,echo=0,link=" + Port + " STDOUT");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            socat = Process.Start(start);
            received = socat.StandardOutput.ReadToEndAsync();
            for (int i = 0; i < 100 && !File.Exists(Port); i++) Thread.Sleep(50);
        }

        /// <summary>
        /// Everything that arrived, once the program has closed the port.
        /// </summary>
        public string Received()
        {
            Thread.Sleep(200);
            socat.Kill();
            socat.WaitForExit();
            return received.Result;
        }

        public void Dispose()
        {
            if (!socat.HasExited) socat.Kill();
            Directory.Delete(folder, true);
            BRARITOR.Properties.Settings.Default.Reload();
        }
    }
}
