// Stands in for UnityEngine.Random: the engine's own random generator.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        /// <summary>In [0, 1], both ends included.</summary>
        public static float value { get { return rng.Next(0x1000001) / (float)0x1000000; } }

        /// <summary>In [min, max], both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>In [min, max): the maximum is excluded; equal bounds give min.</summary>
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            return min < max ? rng.Next(min, max) : min - rng.Next(min - max);
        }
    }
}
