using UnityEngine;

public class RotateObject : MonoBehaviour {
	
	public float speed;
	
	public bool xAxis;
	
	public bool yAxis;
	
	public bool zAxis = true;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		float x = xAxis ? Time.deltaTime * speed : 0;
		float y = yAxis ? Time.deltaTime * speed : 0;
		float z = zAxis ? Time.deltaTime * speed : 0;
		
		transform.Rotate(new Vector3(x, y, z));
	}
}
