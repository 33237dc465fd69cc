using UnityEngine;

// A character: its root, its animation player and the rotor (a child) that turns it towards a target.
public class Rig : MonoBehaviour
{
	public Transform root;
	public Transform rotor;
	public AnimationPlayer player;
	// share of the way the rotor turns to its target in a second
	public float rotorEaseRate = 0.99f;

	Vector3 rotorTargetPos;
	Quaternion rotorTargetRot = Quaternion.identity;

	public Transform Root
	{
		get { return root; }
	}

	public AnimationPlayer Player
	{
		get { return player != null ? player : GetComponentInChildren<AnimationPlayer>(); }
	}

	public void SetLayerRecursively(int layer)
	{
		foreach (Transform t in GetComponentsInChildren<Transform>(true))
		{
			t.gameObject.layer = layer;
		}
	}

	public void SetRotorTarget(Vector3 localPos, Quaternion localRot)
	{
		rotorTargetPos = localPos;
		rotorTargetRot = localRot;
	}

	public void ResetRotorTarget()
	{
		SetRotorTarget(Vector3.zero, Quaternion.identity);
	}

	// one frame's turn of the rotor towards its target
	public void EaseRotor()
	{
		if (rotor == null)
		{
			return;
		}
		rotor.localPosition = Ease.Towards(rotor.localPosition, rotorTargetPos, rotorEaseRate);
		rotor.localRotation = Ease.Towards(rotor.localRotation, rotorTargetRot, rotorEaseRate);
	}
}
