using UnityEngine;


/// <summary>
/// Simple script to destroy this object after time seconds.
/// </summary>
public class DestroyAfterTime : MonoBehaviour {

	public float time = 1f;
	
	void Start(){
		Invoke("KillSelf", time);
	}
	
	void KillSelf () {
		Destroy(gameObject);
	}
}
