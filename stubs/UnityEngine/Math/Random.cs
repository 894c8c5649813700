// Stand-in for UnityEngine's Random (a seedable xorshift128 generator; fixed start seed so runs repeat).
namespace UnityEngine
{
    public static class Random
    {
        static uint _x, _y, _z, _w;

        static Random()
        {
            InitState(0);
        }

        public static void InitState(int seed)
        {
            _x = (uint)seed;
            _y = _x * 1812433253u + 1u;
            _z = _y * 1812433253u + 1u;
            _w = _z * 1812433253u + 1u;
        }

        static uint NextUInt()
        {
            uint t = _x ^ (_x << 11);
            _x = _y;
            _y = _z;
            _z = _w;
            _w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
            return _w;
        }

        // In [0, 1], both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        // In [min, max], both ends included.
        public static float Range(float min, float max) => min + (max - min) * value;

        // In [min, max): max is excluded; equal bounds give min.
        public static int Range(int min, int max)
        {
            if (min == max)
                return min;
            if (min < max)
                return (int)(min + NextUInt() % (uint)(max - min));
            return (int)(min - NextUInt() % (uint)(min - max));
        }
    }
}
