// Stands in for the Kinect for Windows SDK 1.x and its sensor: the frames of one moment of a
// recording, a black colour image, an empty depth image and the recorded skeleton. Each frame holds
// one of the sensor's few buffers until it is disposed; with all of them held, a frame opens as null.
using System;

namespace Microsoft.Kinect
{
    public class AllFramesReadyEventArgs : EventArgs
    {
        readonly KinectSensor sensor;
        readonly SkeletonPoint[] joints;

        internal AllFramesReadyEventArgs(KinectSensor sensor, SkeletonPoint[] joints)
        {
            this.sensor = sensor;
            this.joints = joints;
        }

        public ColorImageFrame OpenColorImageFrame()
        {
            return sensor.ColorStream.IsEnabled && sensor.HoldFrame() ? new ColorImageFrame(sensor) : null;
        }

        public DepthImageFrame OpenDepthImageFrame()
        {
            return sensor.DepthStream.IsEnabled && sensor.HoldFrame() ? new DepthImageFrame(sensor) : null;
        }

        public SkeletonFrame OpenSkeletonFrame()
        {
            return sensor.SkeletonStream.IsEnabled && sensor.HoldFrame() ? new SkeletonFrame(sensor, joints) : null;
        }
    }

    /// <summary>A frame that holds one of its sensor's buffers until it is disposed.</summary>
    public abstract class HeldFrame : IDisposable
    {
        KinectSensor sensor;

        internal HeldFrame(KinectSensor sensor)
        {
            this.sensor = sensor;
        }

        public void Dispose()
        {
            if (sensor != null) sensor.ReleaseFrame();
            sensor = null;
        }
    }

    public class ColorImageFrame : HeldFrame
    {
        internal ColorImageFrame(KinectSensor sensor) : base(sensor) { }

        public int Width { get { return 640; } }
        public int Height { get { return 480; } }
        public int BytesPerPixel { get { return 4; } }
        public int PixelDataLength { get { return Width * Height * BytesPerPixel; } }

        public void CopyPixelDataTo(byte[] pixelData)
        {
            Array.Clear(pixelData, 0, PixelDataLength);
        }
    }

    public class DepthImageFrame : HeldFrame
    {
        internal DepthImageFrame(KinectSensor sensor) : base(sensor) { }

        public const int PlayerIndexBitmask = 7;
        public const int PlayerIndexBitmaskWidth = 3;

        public int Width { get { return 640; } }
        public int Height { get { return 480; } }
        public int PixelDataLength { get { return Width * Height; } }

        public void CopyPixelDataTo(short[] pixelData)
        {
            Array.Clear(pixelData, 0, PixelDataLength);
        }

        /// <summary>Both images share one projection, so a depth pixel maps onto itself.</summary>
        public ColorImagePoint MapToColorImagePoint(int depthX, int depthY, ColorImageFormat colorImageFormat)
        {
            return new ColorImagePoint { X = depthX, Y = depthY };
        }
    }

    public class SkeletonFrame : HeldFrame
    {
        readonly SkeletonPoint[] joints;

        internal SkeletonFrame(KinectSensor sensor, SkeletonPoint[] joints) : base(sensor)
        {
            this.joints = joints;
        }

        public int SkeletonArrayLength { get { return 6; } }

        /// <summary>The first skeleton is tracked at the recorded joints, if any; the rest are not.</summary>
        public void CopySkeletonDataTo(Skeleton[] skeletons)
        {
            for (int i = 0; i < SkeletonArrayLength; i++)
            {
                skeletons[i] = new Skeleton
                {
                    TrackingState = i == 0 && joints != null ? SkeletonTrackingState.Tracked : SkeletonTrackingState.NotTracked,
                    Joints = new JointCollection(joints ?? new SkeletonPoint[20])
                };
            }
        }
    }
}
