using UnityEngine;

public class ConfettiFX : MonoBehaviour
{
	public ParticleSystem[] particles = new ParticleSystem[0];

	public void Stop()
	{
		for (int i = 0; i < particles.Length; i++)
		{
			particles[i].Stop();
		}
	}
}
