using UnityEngine;

public class ParticleShaderMask : MonoBehaviour 
{

	public bool UpdateRect = false;
	
	private Vector3[] testResult;
	private RectTransform content;
	
	// Use this for initialization
	void Start () 
	{

		testResult = new Vector3[4];
		content = this.gameObject.GetComponent<RectTransform> ();
		GetRect ();
	}

	void GetRect()
	{
		content.GetWorldCorners(testResult);
		
		float sMinX = testResult[0].x; // min x 
		float sMinY = testResult[0].y; // min y
		float sMaxX = testResult[2].x; // max x
		float sMaxY = testResult[2].y; // max y
		
		Shader.SetGlobalVector("_UIClipRect", new Vector4(sMinX, sMinY, sMaxX, sMaxY)); // set the global UI mask
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(UpdateRect == true)
		{
			GetRect ();
		}
	}
}
