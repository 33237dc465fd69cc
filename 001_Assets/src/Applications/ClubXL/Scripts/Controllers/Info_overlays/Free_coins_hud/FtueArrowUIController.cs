using Ixviro.V1_1;
using UnityEngine;

public class FtueArrowUIController : MonoBehaviour {
    /// <summary>
    /// The conext for when to show the 'on' game state
    /// Could also allow for more than one context like so string[]
    /// </summary>
    public string context;

    private bool instantiating;

	public void ShowArrow() {
		gameObject.SetActive(true);
		//Prefab Instance is a handy class which allows us to send in a callback action that
		//will be envoked once the prefab finishes loading. In this case is is not needed 
		if (!instantiating) {
			var prefab = GetComponent<PrefabInstance>();
			if (prefab != null) {
				prefab.Instantiate(delegate {
				});
				instantiating = true;
			}
		}
	}

    public void HideArrow() {
		gameObject.SetActive(false);
	}
}//end class
