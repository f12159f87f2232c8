// Stand-in of the engine's Random: one seeded generator for the whole engine (seed 0 until set).
namespace UnityEngine
{
	public sealed class Random
	{
		static int s_Seed;
		static System.Random s_Generator = new System.Random(0);

		/// <summary>
		/// Setting the seed restarts the sequence, so the same seed gives the same numbers.
		/// </summary>
		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_Generator = new System.Random(value);
			}
		}

		/// <summary>
		/// 0..1, both ends included.
		/// </summary>
		public static float value
		{
			get { return s_Generator.Next(0x1000001) / (float)0x1000000; }
		}

		/// <summary>
		/// min..max, both ends included.
		/// </summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		/// <summary>
		/// min..max-1 (max+1..min when max is below min); min when they are equal.
		/// </summary>
		public static int Range(int min, int max)
		{
			if (max == min)
			{
				return min;
			}
			if (max < min)
			{
				return min - s_Generator.Next(min - max);
			}
			return min + s_Generator.Next(max - min);
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f)
					{
						return v;
					}
				}
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f)
					{
						return v;
					}
				}
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = insideUnitSphere;
					if (v.sqrMagnitude > 1E-06f)
					{
						return v.normalized;
					}
				}
			}
		}
	}
}
