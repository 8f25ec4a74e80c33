using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BRARITOR;
using Xunit;

namespace RovControl.Tests
{
    public class RecordingTests
    {
        const string Neutral = "Left Hand: x: 0 y: 0 z: 0\nRight Hand: x: 0 y: 0 z: 0\n";
        const string LeftMoved = "Left Hand: x: 7 y: 0 z: 0\nRight Hand: x: 0 y: 0 z: 0\n";
        const string RightBack = "Left Hand: x: 0 y: 0 z: 0\nRight Hand: x: -2 y: 0 z: -10\n";
        const string RightLowered = "Left Hand: x: 0 y: 0 z: 0\nRight Hand: x: 0 y: -15 z: 0\n";
        const string Released = "Left Hand: x: -5 y: 2 z: 15\nRight Hand: x: 0 y: -15 z: 0\n";

        /// <summary>
        /// The sample recording, as the sensor plays it: the start pose, six calibration steps
        /// with the hands at different depths, then both hands at their centres, a few moves, and
        /// the left wrist pushed forward.
        /// </summary>
        [Fact]
        public void RecordingCalibratesThenTheHandsDriveTheVehicle()
        {
            List<string> prompts = new List<string>();
            Dictionary<string, string> commands = new Dictionary<string, string>();
            Dictionary<string, Color[]> pictures = new Dictionary<string, Color[]>();
            string received;
            using (VehicleLine line = new VehicleLine())
            {
                MainWindow window = MainWindowTests.Open(Path.GetFullPath("sample.rec"), line.Port);
                Stopwatch clock = Stopwatch.StartNew();
                while (clock.Elapsed.TotalSeconds < 43)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                    string kinect = MainWindowTests.Text(window, "kinectTextBox");
                    if (!kinect.StartsWith("Left"))
                    {
                        if (prompts.LastOrDefault() != kinect) prompts.Add(kinect);
                        continue;
                    }
                    commands[kinect] = MainWindowTests.Sent(window);
                    // The left forearm's middle, both calibrated centres, and the right forearm's
                    // middle while the right wrist is lowered.
                    Bitmap camera = (Bitmap)((PictureBox)window.Controls["cameraImageBox"]).Image;
                    pictures[kinect] = new[] { camera.GetPixel(211, 199), camera.GetPixel(195, 204), camera.GetPixel(431, 208), camera.GetPixel(417, 250) };
                }
                window.Close();
                received = line.Received();
            }

            Assert.Equal(new[] { "", "min X\n", "max X\n", "max Y\n", "min Y\n", "max Z\n", "min Z\n" }, prompts);
            Assert.Equal(new[] { Neutral, LeftMoved, RightBack, RightLowered, Released }, commands.Keys);

            Assert.Equal(MainWindowTests.ZeroCommand, commands[Neutral]);
            Assert.Equal("00110101 01010101 01100101 10000101 10100000 11000000 11100000", commands[LeftMoved]);
            Assert.Equal("00101010 01011010 01101010 10011010 10100000 11000000 11100000", commands[RightBack]);
            Assert.Equal(MainWindowTests.ZeroCommand, commands[RightLowered]);
            Assert.Equal(MainWindowTests.ZeroCommand, commands[Released]);

            Assert.Equal(Color.White.ToArgb(), pictures[Neutral][0].ToArgb());
            Assert.Equal(Color.Red.ToArgb(), pictures[Neutral][1].ToArgb());
            Assert.Equal(Color.Red.ToArgb(), pictures[Neutral][2].ToArgb());
            Assert.Equal(Color.White.ToArgb(), pictures[RightLowered][3].ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), pictures[Released][3].ToArgb());

            // The start-up command, then one command a frame under control, the last one the
            // released hands' zeros.
            Assert.Equal(0, received.Length % 56);
            Assert.True(received.Length / 56 > 30);
            Assert.Equal(MainWindowTests.ZeroCommand.Replace(" ", ""), received.Substring(received.Length - 56));
        }

        /// <summary>
        /// Arms held out level and still through all six steps leave every range a single point;
        /// the hands still give values, and the vehicle commands, once calibration ends.
        /// </summary>
        [Fact]
        public void StillArmsStillGiveValuesAfterCalibration()
        {
            string pose = File.ReadLines("sample.rec").First(l => l.StartsWith("0.5 "));
            string recording = Path.GetTempFileName();
            File.WriteAllText(recording, "34" + pose.Substring(3));
            string kinect, received;
            using (VehicleLine line = new VehicleLine())
            {
                MainWindow window = MainWindowTests.Open(recording, line.Port);
                Stopwatch clock = Stopwatch.StartNew();
                while (clock.Elapsed.TotalSeconds < 33)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                kinect = MainWindowTests.Text(window, "kinectTextBox");
                window.Close();
                received = line.Received();
            }
            File.Delete(recording);

            Assert.StartsWith("Left Hand: ", kinect);
            Assert.True(received.Length / 56 > 30);
        }
    }
}
