// Stand-in for Unity (UnityEngine.Random): Unity's xorshift128 generator, seeded with a fixed seed at
// start so that runs repeat; InitState reseeds it. Range(float, float) includes both ends.
namespace UnityEngine
{
    public static class Random
    {
        private static uint itsX, itsY, itsZ, itsW;

        static Random()
        {
            InitState(0);
        }

        public static void InitState(int seed)
        {
            itsX = (uint)seed;
            itsY = itsX * 1812433253u + 1u;
            itsZ = itsY * 1812433253u + 1u;
            itsW = itsZ * 1812433253u + 1u;
        }

        private static uint NextUInt()
        {
            uint t = itsX ^ (itsX << 11);
            itsX = itsY;
            itsY = itsZ;
            itsZ = itsW;
            itsW = itsW ^ (itsW >> 19) ^ t ^ (t >> 8);
            return itsW;
        }

        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }
    }
}
