/*
 * Toggles the BetterButton components on the children of friends and restores their layout. Awake
 * records each child's local position, and OnDisable puts the positions back in child order and
 * turns every button off. EnableFriendButton turns on buttons only for children active in the
 * hierarchy. When exactly one child is active, it opens that child's profile straight away through
 * its ProfilePageHelper.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Ixviro.V1_1;

public class ButtonIslandFriend: MonoBehaviour {

	//////////////////////////////////////////////////////////////////////
	/// 				Inspector Properties
	//////////////////////////////////////////////////////////////////////
	public Transform friends;
    /// <summary>
    /// Positions are stored by child order, so OnDisable relies on friends having the same
    /// children, in the same order, as it had in Awake.
    /// </summary>
    private List<Vector3> originalFriendsPos = new List<Vector3>();

	//////////////////////////////////////////////////////////////////////
	///                   	Mono-related Functions
	//////////////////////////////////////////////////////////////////////
	void Awake() {
        foreach (Transform f in friends){
            originalFriendsPos.Add(f.localPosition);
        }
	}

    void OnDisable() {
        int pos = 0;
        foreach (Transform f in friends)
        {
            f.localPosition = originalFriendsPos[pos];
            pos++;
        }
        DisableFriendButton();
	}

    public void EnableFriendButton() {
        int friendCount = 0;
        Transform friendTransform = null;
        foreach (Transform f in friends) {
            if (f.gameObject.activeInHierarchy) {
                f.GetComponent<BetterButton>().enabled = true;
                friendCount++;
                friendTransform = f;
            }
        }

        if (friendCount == 1) {
            friendTransform.GetComponent<ProfilePageHelper>().ShowPlayerProfileByFbId();
        }

    }

    public void DisableFriendButton() {
        foreach (Transform f in friends) {
            f.GetComponent<BetterButton>().enabled = false;

		}
    }
}
