using UnityEngine;

// The table's shared particle effects, played where they are needed.
public class GlobalParticleSystems : MonoBehaviour
{
    public static GlobalParticleSystems Inst;

    public ParticleSystem cardVanishSparkle;
    public ParticleSystem totemSparkle;
    public ParticleSystem totemSmoke;

    void Awake()
    {
        Inst = this;
    }

    public void EmitAt(ParticleSystem ps, Vector3 position, Quaternion rotation)
    {
        ps.transform.position = position;
        ps.transform.rotation = rotation;
        ps.Play();
    }
}
