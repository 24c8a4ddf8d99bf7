// Stand-in for Unity (UnityEngine.AnimationCurve, UnityEngine.Keyframe): a curve of keys evaluated with
// cubic Hermite interpolation of the keys' tangents (an infinite tangent holds the value, as Unity's
// "constant" tangents), clamped before the first and after the last key; no keys evaluate to 0.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        /// <summary>
        /// Unlike Unity's Keyframe, this one has no weights or weighted mode, so every tangent acts
        /// as unweighted.
        /// </summary>
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// There is no preWrapMode or postWrapMode here: Evaluate always clamps outside the keys,
        /// as Unity does under its default ClampForever.
        /// </summary>
        private List<Keyframe> itsKeys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return itsKeys.ToArray(); }
            set
            {
                itsKeys = new List<Keyframe>(value ?? new Keyframe[0]);
                itsKeys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public float Evaluate(float time)
        {
            if (itsKeys.Count == 0) return 0f;
            if (time <= itsKeys[0].time) return itsKeys[0].value;
            Keyframe aLast = itsKeys[itsKeys.Count - 1];
            if (time >= aLast.time) return aLast.value;
            int anIndex = 0;
            while (time > itsKeys[anIndex + 1].time) anIndex++;
            Keyframe aStart = itsKeys[anIndex];
            Keyframe anEnd = itsKeys[anIndex + 1];
            float aDuration = anEnd.time - aStart.time;
            if (aDuration <= 0f) return anEnd.value;
            if (float.IsInfinity(aStart.outTangent) || float.IsInfinity(anEnd.inTangent)) return aStart.value;
            float t = (time - aStart.time) / aDuration;
            float t2 = t * t, t3 = t2 * t;
            float m0 = aStart.outTangent * aDuration;
            float m1 = anEnd.inTangent * aDuration;
            return (2f * t3 - 3f * t2 + 1f) * aStart.value + (t3 - 2f * t2 + t) * m0
                + (-2f * t3 + 3f * t2) * anEnd.value + (t3 - t2) * m1;
        }
    }
}
