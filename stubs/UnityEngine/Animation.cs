// Stand-in for Unity (UnityEngine.Animation, AnimationClip, AnimationState): plain. An Animation holds
// its clips by name and their states; Play marks one as playing. Nothing samples the clips (the only
// user, TTExportNode, has no callers).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public void EnsureQuaternionContinuity()
        {
        }
    }

    public sealed class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public float time { get; set; }
        public bool enabled { get; set; }
    }

    public sealed class Animation : Behaviour
    {
        private Dictionary<string, AnimationState> itsStates = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                AnimationState aState;
                return itsStates.TryGetValue(name, out aState) ? aState : null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            itsStates[newName] = new AnimationState { clip = clip };
        }

        public bool Play(string animation)
        {
            AnimationState aState = this[animation];
            if (aState == null) return false;
            foreach (AnimationState anOther in itsStates.Values) anOther.enabled = false;
            aState.enabled = true;
            return true;
        }
    }
}
