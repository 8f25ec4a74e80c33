using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.Kinect;

namespace BRARITOR
{
    /// <summary>
    /// Shows the thruster diagram, the camera view and the two text boxes, and joins the serial
    /// port, BubbleBee, the Kinect sensor and ProcessFrame.
    /// </summary>
    public partial class MainWindow : Form
    {
        SerialPort port;
        BubbleBee bubbleBee;
        KinectSensor sensor;
        ProcessFrame processFrame;

        public MainWindow()
        {
            InitializeComponent();

            port = new SerialPort(Properties.Settings.Default.PortName);
            bubbleBee = new BubbleBee(port, rovImageBox, this);

            foreach (KinectSensor s in KinectSensor.KinectSensors)
            {
                if (s.Status == KinectStatus.Connected)
                {
                    sensor = s;
                    break;
                }
            }
            if (sensor == null)
            {
                SetKinectTextBox("No Kinect connected");
                return;
            }

            sensor.ColorStream.Enable(ColorImageFormat.RgbResolution640x480Fps30);
            sensor.DepthStream.Enable(DepthImageFormat.Resolution640x480Fps30);
            sensor.SkeletonStream.Enable();
            processFrame = new ProcessFrame(this, sensor);
            sensor.AllFramesReady += new EventHandler<AllFramesReadyEventArgs>(Sensor_AllFramesReady);
            sensor.Start();
        }

        private void Sensor_AllFramesReady(object sender, AllFramesReadyEventArgs e)
        {
            processFrame.SetColorImageFrame(e.OpenColorImageFrame());
            processFrame.setDepthImageFrame(e.OpenDepthImageFrame());
            processFrame.setSkeletonFrame(e.OpenSkeletonFrame());
            processFrame.ProcessFrames();
        }

        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (sensor != null) sensor.Stop();
            port.Close();
        }

        public void SetROVImageBox(Bitmap image)
        {
            ShowImage(rovImageBox, image);
        }

        public void SetSkeleton(Bitmap image)
        {
            ShowImage(cameraImageBox, image);
        }

        public void SetColorImage(Bitmap image)
        {
            ShowImage(cameraImageBox, image);
        }

        /// <summary>
        /// A new picture arrives with every frame, so the one it replaces is disposed.
        /// </summary>
        private void ShowImage(PictureBox box, Bitmap image)
        {
            Image old = box.Image;
            box.Image = image;
            if (old != null) old.Dispose();
        }

        public void SetKinectTextBox(string text)
        {
            kinectTextBox.Text = text;
        }

        public void SetSendingTextBox(string text)
        {
            sendingTextBox.Text = text;
        }

        /// <summary>
        /// Writes the message as it is, opening the port if it is closed and leaving it open. A
        /// port that can't be opened drops the message.
        /// </summary>
        public void SendToRov(string message)
        {
            try
            {
                if (!port.IsOpen) port.Open();
                port.Write(message);
            }
            catch (System.IO.IOException) { }
        }

        public void SendToBubbleBee(bool left, bool right, int lx, int ly, int lz, int rx, int ry, int rz)
        {
            bubbleBee.SendToROV(left, right, lx, ly, lz, rx, ry, rz);
        }
    }
}
