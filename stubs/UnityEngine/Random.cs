// Stand-in for UnityEngine.Random (Unity engine random numbers).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();
        /// <summary>
        /// Never 1 here, so the float Range never returns max; Unity's value and float Range
        /// include the upper end.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }
}
