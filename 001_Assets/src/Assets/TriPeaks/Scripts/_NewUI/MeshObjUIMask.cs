using UnityEngine;

[ExecuteInEditMode]
public class MeshObjUIMask : MonoBehaviour
{
	public Renderer[] Renderers;
	public bool UpdateRect = false;

	private Vector3[] rectResult;
	private RectTransform content;
	MaterialPropertyBlock props;

	// Use this for initialization
	void Start()
	{
		SetMaskRect();
	}

	void SetMaskRect()
	{
		if(content == null)
		{
			content = gameObject.GetComponent<RectTransform>();
		}

		// get world space positions of 4 corner points
		rectResult = new Vector3[4];
		content.GetWorldCorners(rectResult);

		float minX = rectResult[0].x; // min x 
		float minY = rectResult[0].y; // min y
		float maxX = rectResult[2].x; // max x
		float maxY = rectResult[2].y; // max y
		
		foreach(Renderer itemRenderer in Renderers)
		{
			props = new MaterialPropertyBlock();
			itemRenderer.GetPropertyBlock (props);
			props.Clear ();
			props.SetVector ("_UIMeshClipRect", new Vector4 (minX, minY, maxX, maxY));
			itemRenderer.SetPropertyBlock (props);
		}

	}
	
	// Update is called once per frame
	void Update()
	{
		if(UpdateRect == true)
		{
			SetMaskRect();
		}
	}
}
