// Stand-in for UnityEngine.Random (the engine cannot be had here): seeded pseudo-random values with Unity's ranges, the members that src/ calls; the host may reseed it for deterministic runs.
namespace UnityEngine
{
	public static class Random
	{
		/// <summary>
		/// The starting seed is fixed, so each run repeats one sequence until Reseed is called;
		/// Unity seeds randomly at startup.
		/// </summary>
		static System.Random s_Rng = new System.Random(12345);

		internal static void Reseed(int seed)
		{
			s_Rng = new System.Random(seed);
		}

		public static float value
		{
			get { return (float)s_Rng.NextDouble(); }
		}

		/// <summary>
		/// NextDouble stays below 1, so maxInclusive is never returned here, though Unity's float
		/// Range can return it.
		/// </summary>
		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * (float)s_Rng.NextDouble();
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive)
				return minInclusive;
			if (minInclusive < maxExclusive)
				return (int)(minInclusive + (long)(s_Rng.NextDouble() * ((long)maxExclusive - minInclusive)));
			// Swapped bounds: Unity then returns a value in (max, min].
			return (int)(minInclusive - (long)(s_Rng.NextDouble() * ((long)minInclusive - maxExclusive)));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = s_Rng.NextDouble() * 2.0 * System.Math.PI;
				double radius = System.Math.Sqrt(s_Rng.NextDouble());
				return new Vector2((float)(System.Math.Cos(angle) * radius), (float)(System.Math.Sin(angle) * radius));
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				double z = s_Rng.NextDouble() * 2.0 - 1.0;
				double angle = s_Rng.NextDouble() * 2.0 * System.Math.PI;
				double r = System.Math.Sqrt(System.Math.Max(0.0, 1.0 - z * z));
				return new Vector3((float)(System.Math.Cos(angle) * r), (float)(System.Math.Sin(angle) * r), (float)z);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				double radius = System.Math.Pow(s_Rng.NextDouble(), 1.0 / 3.0);
				return onUnitSphere * (float)radius;
			}
		}

		public static Quaternion rotation
		{
			get
			{
				// Uniformly distributed unit quaternion.
				double u1 = s_Rng.NextDouble();
				double u2 = s_Rng.NextDouble() * 2.0 * System.Math.PI;
				double u3 = s_Rng.NextDouble() * 2.0 * System.Math.PI;
				double a = System.Math.Sqrt(1.0 - u1);
				double b = System.Math.Sqrt(u1);
				return new Quaternion(
					(float)(a * System.Math.Sin(u2)),
					(float)(a * System.Math.Cos(u2)),
					(float)(b * System.Math.Sin(u3)),
					(float)(b * System.Math.Cos(u3)));
			}
		}
	}
}
