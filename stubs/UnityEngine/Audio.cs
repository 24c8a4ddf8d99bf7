// Stand-in for Unity (UnityEngine.AudioSource, UnityEngine.AudioClip): nothing is heard. A source holds
// its clip, volume and loop flag; after Play it counts as playing until Stop or Pause, or, when it does
// not loop, until its clip's length has passed on the game clock (Time.time).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip aClip = new AudioClip();
            aClip.name = name;
            aClip.samples = lengthSamples;
            aClip.channels = channels;
            aClip.frequency = frequency;
            return aClip;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool itsIsPlaying;
        private float itsStartTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get
            {
                if (!itsIsPlaying || clip == null) return false;
                return loop || Time.time - itsStartTime < clip.length;
            }
        }

        public void Play()
        {
            itsIsPlaying = true;
            itsStartTime = Time.time;
        }

        public void Stop() { itsIsPlaying = false; }
        public void Pause() { itsIsPlaying = false; }
    }
}
