// Engine stand-in (UnityEngine replacement for running the game on .NET): random numbers on System.Random.
namespace UnityEngine
{
	public static class Random
	{
		private static System.Random _rng = new System.Random();

		// Integer range: max is exclusive.
		public static int Range(int min, int max)
		{
			return max <= min ? min : _rng.Next(min, max);
		}

		// Float range: both ends inclusive.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		public static float value
		{
			get { return (float)(_rng.NextInt64(0, (1L << 24) + 1) / (double)(1 << 24)); }
		}
	}
}
