using UnityEngine;

// Curves over t in [0, 1]: slow = zero slope at that end, linear = slope one, fast = slope two.
[System.Serializable]
public class Interpolator
{
	public enum SlopeType
	{
		Linear,
		Slow,
	}

	public float duration;
	public SlopeType startSlope;
	public SlopeType endSlope;
	public float t;

	public Interpolator(float duration, SlopeType startSlope, SlopeType endSlope, float t)
	{
		this.duration = duration;
		this.startSlope = startSlope;
		this.endSlope = endSlope;
		this.t = t;
	}

	public static float SlowToSlow(float t) { return t * t * (3f - 2f * t); }
	public static float SlowToFast(float t) { return t * t; }
	public static float SlowToLinear(float t) { return t * t * (2f - t); }
	public static float LinearToSlow(float t) { return t * (1f + t - t * t); }
	static float Linear(float t) { return t; }

	float elapsed;

	public void Init()
	{
		elapsed = t * duration;
	}

	// one frame further from 'from' to 'to'
	public Vector3 Advance(Vector3 from, Vector3 to)
	{
		elapsed += Time.deltaTime;
		t = duration > 0f ? Mathf.Min(1f, elapsed / duration) : 1f;
		return from + (to - from) * Evaluate(t);
	}

	float Evaluate(float t)
	{
		if (startSlope == SlopeType.Slow)
			return endSlope == SlopeType.Slow ? SlowToSlow(t) : SlowToLinear(t);
		return endSlope == SlopeType.Slow ? LinearToSlow(t) : Linear(t);
	}
}
