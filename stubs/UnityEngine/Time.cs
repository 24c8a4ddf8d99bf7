// Stand-in for Unity (UnityEngine.Time): time advances by StandIn.FrameStep each frame, so that
// runs repeat.
namespace UnityEngine
{
    public class Time
    {
        internal static double itsTime;
        internal static int itsFrameCount;

        // The time at the beginning of this frame.
        public static float time { get { return (float)itsTime; } }
        public static float deltaTime { get { return StandIn.FrameStep; } }
        public static float unscaledDeltaTime { get { return StandIn.FrameStep; } }
        public static int frameCount { get { return itsFrameCount; } }
    }
}
