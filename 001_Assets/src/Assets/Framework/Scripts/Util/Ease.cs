using UnityEngine;

// Moves a value towards a target each frame: 'rate' is the share of the way covered in one second.
public static class Ease
{
	static float Remaining(float rate)
	{
		return Mathf.Pow(1f - rate, Time.deltaTime);
	}

	public static float Towards(float current, float target, float rate)
	{
		return target + (current - target) * Remaining(rate);
	}

	public static Vector3 Towards(Vector3 current, Vector3 target, float rate)
	{
		return target + (current - target) * Remaining(rate);
	}

	public static Quaternion Towards(Quaternion current, Quaternion target, float rate)
	{
		return Quaternion.Slerp(target, current, Remaining(rate));
	}
}
