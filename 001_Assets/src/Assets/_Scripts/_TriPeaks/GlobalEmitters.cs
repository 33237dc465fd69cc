using UnityEngine;

// The table's shared emitters (the wave splash), played where they are needed.
public class GlobalEmitters : MonoBehaviour
{
	public static GlobalEmitters Inst;

	public ParticleSystem splash;

	void Awake()
	{
		Inst = this;
	}

	public void EmitAt(ParticleSystem emitter, Vector3 position)
	{
		emitter.transform.position = position;
		emitter.Play();
	}
}
