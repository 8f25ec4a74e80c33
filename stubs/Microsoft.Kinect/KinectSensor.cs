// Stands in for the Kinect for Windows SDK 1.x and its sensor: the sensor plays a recorded
// skeleton (the file that KINECT_RECORDING names) instead of reading a device.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Microsoft.Kinect
{
    public enum KinectStatus { Connected }

    public enum ColorImageFormat { RgbResolution640x480Fps30 }

    public enum DepthImageFormat { Resolution640x480Fps30 }

    public class ColorImageStream
    {
        internal bool IsEnabled;

        public void Enable(ColorImageFormat format) { IsEnabled = true; }
    }

    public class DepthImageStream
    {
        internal bool IsEnabled;

        public void Enable(DepthImageFormat format) { IsEnabled = true; }
    }

    public class SkeletonStream
    {
        internal bool IsEnabled;

        public void Enable() { IsEnabled = true; }
    }

    /// <summary>
    /// A connected sensor that raises AllFramesReady about 30 times a second from Start() until
    /// Stop() or the end of its recording.
    /// </summary>
    public class KinectSensor
    {
        /// <summary>Focal length in pixels of the pinhole projection onto both 640×480 images.</summary>
        const double FocalLength = 571;

        /// <summary>Frames that can be held undisposed at once; past that no new frame opens.</summary>
        const int FrameBuffers = 6;

        /// <summary>Each recorded pose with the time it ends; null joints mean nobody is tracked.</summary>
        readonly List<KeyValuePair<double, SkeletonPoint[]>> poses = new List<KeyValuePair<double, SkeletonPoint[]>>();
        SynchronizationContext context;
        Stopwatch clock;
        Timer timer;
        int pending;
        int heldFrames;

        public KinectStatus Status { get { return KinectStatus.Connected; } }
        public ColorImageStream ColorStream { get; private set; }
        public DepthImageStream DepthStream { get; private set; }
        public SkeletonStream SkeletonStream { get; private set; }

        public event EventHandler<AllFramesReadyEventArgs> AllFramesReady;

        /// <summary>
        /// One sensor while KINECT_RECORDING names a readable recording, else none.
        /// </summary>
        public static ReadOnlyCollection<KinectSensor> KinectSensors
        {
            get
            {
                List<KinectSensor> sensors = new List<KinectSensor>();
                string path = Environment.GetEnvironmentVariable("KINECT_RECORDING");
                if (!String.IsNullOrEmpty(path) && File.Exists(path))
                    sensors.Add(new KinectSensor(File.ReadAllLines(path)));
                return sensors.AsReadOnly();
            }
        }

        /// <summary>
        /// Reads lines of "seconds JointType=x,y,z ..." (metres); a line holds its pose for its
        /// seconds, a joint it leaves out keeps its earlier place, and a line with no joints tracks
        /// nobody. Lines starting with # are comments.
        /// </summary>
        KinectSensor(string[] lines)
        {
            ColorStream = new ColorImageStream();
            DepthStream = new DepthImageStream();
            SkeletonStream = new SkeletonStream();
            SkeletonPoint[] joints = new SkeletonPoint[20];
            double end = 0;
            foreach (string line in lines)
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                end += Double.Parse(words[0], CultureInfo.InvariantCulture);
                joints = (SkeletonPoint[])joints.Clone();
                for (int i = 1; i < words.Length; i++)
                {
                    string[] joint = words[i].Split('=');
                    string[] xyz = joint[1].Split(',');
                    joints[(int)Enum.Parse(typeof(JointType), joint[0])] = new SkeletonPoint
                    {
                        X = Single.Parse(xyz[0], CultureInfo.InvariantCulture),
                        Y = Single.Parse(xyz[1], CultureInfo.InvariantCulture),
                        Z = Single.Parse(xyz[2], CultureInfo.InvariantCulture)
                    };
                }
                poses.Add(new KeyValuePair<double, SkeletonPoint[]>(end, words.Length > 1 ? joints : null));
            }
        }

        /// <summary>
        /// Frames are raised on the thread that calls Start, through its SynchronizationContext.
        /// </summary>
        public void Start()
        {
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            clock = Stopwatch.StartNew();
            timer = new Timer(Tick, null, 0, 33);
        }

        public void Stop()
        {
            if (timer != null) timer.Dispose();
            timer = null;
        }

        void Tick(object state)
        {
            // At most one frame waits in the queue, so a slow handler drops frames instead of
            // falling behind the clock.
            if (Interlocked.Exchange(ref pending, 1) == 0) context.Post(RaiseFrame, null);
        }

        void RaiseFrame(object state)
        {
            pending = 0;
            double now = clock.Elapsed.TotalSeconds;
            int index = poses.FindIndex(p => now < p.Key);
            if (timer == null || index < 0)
            {
                Stop();
                return;
            }
            EventHandler<AllFramesReadyEventArgs> handler = AllFramesReady;
            if (handler != null) handler(this, new AllFramesReadyEventArgs(this, poses[index].Value));
        }

        internal bool HoldFrame()
        {
            if (heldFrames == FrameBuffers) return false;
            heldFrames++;
            return true;
        }

        internal void ReleaseFrame()
        {
            heldFrames--;
        }

        public DepthImagePoint MapSkeletonPointToDepth(SkeletonPoint point, DepthImageFormat format)
        {
            return new DepthImagePoint
            {
                X = Project(point.X, point.Z, 320),
                Y = Project(-point.Y, point.Z, 240),
                Depth = (int)Math.Round(point.Z * 1000) << DepthImageFrame.PlayerIndexBitmaskWidth
            };
        }

        public ColorImagePoint MapSkeletonPointToColor(SkeletonPoint point, ColorImageFormat format)
        {
            DepthImagePoint depth = MapSkeletonPointToDepth(point, DepthImageFormat.Resolution640x480Fps30);
            return new ColorImagePoint { X = depth.X, Y = depth.Y };
        }

        static int Project(float offset, float z, int centre)
        {
            return (int)Math.Round(centre + FocalLength * offset / z);
        }
    }
}
