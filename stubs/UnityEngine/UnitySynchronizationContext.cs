// Stand-in for Unity (UnityEngine.UnitySynchronizationContext): the main thread's synchronization context.
// An await made on the main thread goes on there: a continuation posted from another thread (an
// HttpClient answer) runs in the next frame, after the Updates (StandIn.RunFrame). The host puts it on
// its thread while it runs the scene (player/Program.cs).
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    public sealed class UnitySynchronizationContext : SynchronizationContext
    {
        public static readonly UnitySynchronizationContext Main = new UnitySynchronizationContext();

        readonly ConcurrentQueue<(SendOrPostCallback, object)> itsTasks = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback theCallback, object theState)
        {
            itsTasks.Enqueue((theCallback, theState));
        }

        public override void Send(SendOrPostCallback theCallback, object theState)
        {
            theCallback(theState);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        // runs the continuations posted so far, on the frame's thread, with this context current
        internal void ExecuteTasks()
        {
            SynchronizationContext aPrevious = Current;
            SetSynchronizationContext(this);
            try
            {
                for (int aCount = itsTasks.Count; aCount > 0 && itsTasks.TryDequeue(out var aTask); aCount--)
                {
                    try
                    {
                        aTask.Item1(aTask.Item2);
                    }
                    catch (System.Exception anException)
                    {
                        Debug.LogException(anException);
                    }
                }
            }
            finally
            {
                SetSynchronizationContext(aPrevious);
            }
        }
    }
}
