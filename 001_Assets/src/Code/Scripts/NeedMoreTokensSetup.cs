using UnityEngine;

public class NeedMoreTokensSetup : MonoBehaviour {

	public TokenBundle tokenBundle;


	// Use this for initialization
	void Start () {
		tokenBundle.InitializeForFirstProduct();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
