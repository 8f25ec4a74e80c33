// Stands in for the Kinect for Windows SDK 1.x and its sensor: skeletons, joints and the points
// that the sensor maps them to.
namespace Microsoft.Kinect
{
    public enum JointType
    {
        HipCenter, Spine, ShoulderCenter, Head,
        ShoulderLeft, ElbowLeft, WristLeft, HandLeft,
        ShoulderRight, ElbowRight, WristRight, HandRight,
        HipLeft, KneeLeft, AnkleLeft, FootLeft,
        HipRight, KneeRight, AnkleRight, FootRight
    }

    public enum SkeletonTrackingState { NotTracked, PositionOnly, Tracked }

    /// <summary>A place in the sensor's space, in metres; Z is the distance from the sensor.</summary>
    public struct SkeletonPoint
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    public struct DepthImagePoint
    {
        public int X { get; set; }
        public int Y { get; set; }
        /// <summary>Millimetres shifted left by DepthImageFrame.PlayerIndexBitmaskWidth.</summary>
        public int Depth { get; set; }
    }

    public struct ColorImagePoint
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    public struct Joint
    {
        public SkeletonPoint Position { get; set; }
    }

    public class JointCollection
    {
        readonly SkeletonPoint[] positions;

        internal JointCollection(SkeletonPoint[] positions)
        {
            this.positions = positions;
        }

        public Joint this[JointType jointType]
        {
            get { return new Joint { Position = positions[(int)jointType] }; }
        }
    }

    public class Skeleton
    {
        public SkeletonTrackingState TrackingState { get; set; }
        public JointCollection Joints { get; set; }
    }
}
