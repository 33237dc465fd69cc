/*
 * In each LateUpdate, reads the live particles of the ParticleSystem on this object into a buffer,
 * overwrites the enabled axes with fixed values and writes them back.
 */
using UnityEngine;

public class LockParticlesToAxis : MonoBehaviour
{
  private ParticleSystem _system;
  /// <summary>
  /// GetParticles fills at most the buffer length, so at most 1000 particles are handled per frame.
  /// </summary>
  private ParticleSystem.Particle[] _particles = new ParticleSystem.Particle[1000];

  public bool lockX;
  public float xVal = 0.01f;
  public bool lockY;
  public float yVal = 0.01f;
  public bool lockZ;
  public float zVal = 0.01f;

  void Awake()
  {
    _system = GetComponent<ParticleSystem>();
  }
	
  void LateUpdate()
  {
    int particleCount = _system.GetParticles(_particles);
    for (int i = 0; i < particleCount; i++)
    {
      Vector3 pos = _particles[i].position;

      if (lockX)
      {
        pos.x = xVal;
      }

      if (lockY)
      {
        pos.y = yVal;
      }

      if (lockZ)
      {
        pos.z = zVal;
      }

      _particles[i].position = pos;
    }

    _system.SetParticles(_particles,particleCount);
  }
}
