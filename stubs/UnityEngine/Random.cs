// Stand-in for the Unity engine (UnityEngine): Random, seeded by GAME_SEED when it is set.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random rng = CreateGenerator();

        static System.Random CreateGenerator()
        {
            string seed = Environment.GetEnvironmentVariable("GAME_SEED");
            return string.IsNullOrEmpty(seed) ? new System.Random() : new System.Random(int.Parse(seed));
        }

        // The upper bound is excluded; an empty range gives min.
        public static int Range(int min, int max)
        {
            return max > min ? rng.Next(min, max) : min;
        }

        public static float Range(float min, float max)
        {
            return min + (float)rng.NextDouble() * (max - min);
        }
    }
}
