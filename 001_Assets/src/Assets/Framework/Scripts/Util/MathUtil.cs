using UnityEngine;

public static class MathUtil
{
	public static float Abs(float v) { return v < 0f ? -v : v; }
	public static int Abs(int v) { return v < 0 ? -v : v; }

	public static int Min(int a, int b) { return a < b ? a : b; }
	public static long Min(long a, long b) { return a < b ? a : b; }
	public static float Min(float a, float b) { return a < b ? a : b; }
	public static int Max(int a, int b) { return a > b ? a : b; }
	public static long Max(long a, long b) { return a > b ? a : b; }
	public static float Max(float a, float b) { return a > b ? a : b; }

	public static int Clamp(int v, int min, int max) { return v < min ? min : (v > max ? max : v); }
	public static float Clamp(float v, float min, float max) { return v < min ? min : (v > max ? max : v); }

	public static float Dist(float a, float b) { return Abs(a - b); }
	public static int Dist(int a, int b) { return Abs(a - b); }

	// unclamped
	public static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
	public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
	public static float InverseLerp(float a, float b, float v) { return (v - a) / (b - a); }

	// v from [inMin, inMax] onto [outMin, outMax]
	public static float Rescale(float v, float inMin, float inMax, float outMin, float outMax)
	{
		return Lerp(outMin, outMax, InverseLerp(inMin, inMax, v));
	}

	public static float RescaleClamped(float v, float inMin, float inMax, float outMin, float outMax)
	{
		return Lerp(outMin, outMax, Clamp(InverseLerp(inMin, inMax, v), 0f, 1f));
	}

	// into [0, n)
	public static float Wrap0N(float v, float n)
	{
		float r = v % n;
		return r < 0f ? r + n : r;
	}

	public static int Wrap0N(int v, int n)
	{
		int r = v % n;
		return r < 0 ? r + n : r;
	}

	public static void Shuffle<T>(T[] array)
	{
		for (int i = array.Length - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T tmp = array[i];
			array[i] = array[j];
			array[j] = tmp;
		}
	}
}
