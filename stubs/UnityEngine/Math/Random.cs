// A plain stand-in for Unity's Random: one shared generator (System.Random), seeded with InitState for repeatable runs.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        // 0..1, both ends included.
        public static float value => generator.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        // minInclusive..maxInclusive.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // minInclusive..maxExclusive-1; min when the two are equal. With max below min, the range runs down from min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive) return (int)(minInclusive + (long)(generator.NextDouble() * ((long)maxExclusive - minInclusive)));
            if (maxExclusive < minInclusive) return (int)(minInclusive - (long)(generator.NextDouble() * ((long)minInclusive - maxExclusive)));
            return minInclusive;
        }

        // A uniformly distributed direction of length 1.
        public static Vector3 onUnitSphere
        {
            get
            {
                double z = generator.NextDouble() * 2.0 - 1.0;
                double angle = generator.NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }

        // A uniformly distributed point in the ball of radius 1.
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(generator.NextDouble(), 1.0 / 3.0);
    }
}
