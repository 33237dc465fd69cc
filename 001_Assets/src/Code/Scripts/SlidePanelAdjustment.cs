using UnityEngine;

public class SlidePanelAdjustment : MonoBehaviour {
	public Camera camera; // screen camera to watch aspect ratio
	public float extraWidthAt16x9; // the total amount of width added when we are 16x9 aspect ratio and above
	private UIGrid grid;
	private int numChildren;
	public GameObject nextPanelButton;
	public GameObject previousPanelButton;
	float manualHeight;

	public SpringPanel.OnFinished onFinished = null;

	// Use this for initialization
	void Start () {
		manualHeight = NGUITools.FindInParents<UIRoot> (this.gameObject).manualHeight;

		grid = transform.GetComponent<UIGrid>();
		// is our camera more than 4:3 aspect ratio
		float startingWidth = grid.cellWidth;
		grid.cellWidth = startingWidth + (camera.aspect - 4f/3f) * (extraWidthAt16x9 / (16f/9f - 4f/3f));
		grid.Reposition();

		//and num of children
		numChildren = transform.childCount;

		// set button scale
		float width = manualHeight / Screen.height * Screen.width; // fore some odd reason we need the manual height with Y

		float newScale = ((width - grid.cellWidth) / 2f) * 1.5f;
		nextPanelButton.transform.localScale = new Vector3(newScale, nextPanelButton.transform.localScale.y, nextPanelButton.transform.localScale.z);
		previousPanelButton.transform.localScale = new Vector3(newScale, previousPanelButton.transform.localScale.y, previousPanelButton.transform.localScale.z);
	}
	
	void NextItem () {
		Vector3 pos = grid.transform.parent.transform.localPosition;
		
		pos.x = Mathf.RoundToInt(pos.x / grid.cellWidth) * grid.cellWidth;
		// we always add one moves towards the left
		if (grid.transform.parent.transform.localPosition.x - grid.cellWidth >= (numChildren -1) * -grid.cellWidth){ // is not at max go to the left
			pos -= new Vector3(grid.cellWidth, 0f, 0f);
		}else{
			pos = new Vector3((numChildren -1) * -grid.cellWidth, pos.y, pos.z);
		}
		SpringPanel.Begin(grid.transform.parent.transform.gameObject, pos, 8).onFinished = onFinished;
	}

	void PreviousItem () {
		Vector3 pos = grid.transform.parent.transform.localPosition;
		pos.x = Mathf.RoundToInt(pos.x / grid.cellWidth) * grid.cellWidth;
		// we always subtract one moves towards the right
		// if number added would be less than zero then i am already at the end go to zero
		if (grid.transform.parent.transform.localPosition.x + grid.cellWidth <= 0){
			pos += new Vector3(grid.cellWidth, 0f, 0f);
		}else{
			pos = new Vector3(0, pos.y, pos.z);
		}
		SpringPanel.Begin(grid.transform.parent.transform.gameObject, pos, 8).onFinished = onFinished;
	}
}
