// Stand-in for the engine's Random: a seedable xorshift128 generator whose state can be saved and restored.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            private int s0;
            private int s1;
            private int s2;
            private int s3;

            internal State(int s0, int s1, int s2, int s3)
            {
                this.s0 = s0;
                this.s1 = s1;
                this.s2 = s2;
                this.s3 = s3;
            }

            internal uint this[int index]
            {
                get
                {
                    switch (index)
                    {
                        case 0: return (uint)s0;
                        case 1: return (uint)s1;
                        case 2: return (uint)s2;
                        default: return (uint)s3;
                    }
                }
            }
        }

        private static uint x, y, z, w;

        // The engine seeds from the clock; this stand-in starts from a fixed seed so runs repeat.
        static Random()
        {
            InitState(0);
        }

        public static void InitState(int seed)
        {
            unchecked
            {
                x = (uint)seed;
                y = x * 1812433253u + 1u;
                z = y * 1812433253u + 1u;
                w = z * 1812433253u + 1u;
            }
        }

        public static State state
        {
            get { return new State((int)x, (int)y, (int)z, (int)w); }
            set
            {
                x = value[0];
                y = value[1];
                z = value[2];
                w = value[3];
            }
        }

        private static uint NextUInt()
        {
            unchecked
            {
                uint t = x ^ (x << 11);
                x = y;
                y = z;
                z = w;
                w = w ^ (w >> 19) ^ t ^ (t >> 8);
                return w;
            }
        }

        /// <summary>A float in 0..1, both ends included.</summary>
        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        /// <summary>A float from min to max, both included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive * (1f - t) + maxInclusive * t;
        }

        /// <summary>An int from min up to but not including max (from max excluded up to min when max is smaller).</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + (long)(NextUInt() % (ulong)((long)maxExclusive - minInclusive)));
            if (maxExclusive < minInclusive)
                return (int)(minInclusive - (long)(NextUInt() % (ulong)((long)minInclusive - maxExclusive)));
            return minInclusive;
        }

        /// <summary>A uniform point in the unit disc.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f;
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }

        /// <summary>A uniform point on the unit sphere's surface.</summary>
        public static Vector3 onUnitSphere
        {
            get
            {
                float zc = Range(-1f, 1f);
                float angle = value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(Mathf.Max(0f, 1f - zc * zc));
                return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, zc);
            }
        }

        /// <summary>A uniform point in the unit ball.</summary>
        public static Vector3 insideUnitSphere
        {
            get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); }
        }
    }
}
