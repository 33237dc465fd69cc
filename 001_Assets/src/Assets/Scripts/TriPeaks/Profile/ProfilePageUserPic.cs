/*
 * Shows one user portrait image on the profile page as a scene-wide singleton. Each of the three
 * setters loads a sprite asynchronously into userPic when its value changes: fbId from a Facebook
 * profile image URL, uuid by fetching the player's picId over the network, and picId directly from
 * the portrait collection. Whichever callback completes last sets the image.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfilePageUserPic : MonoBehaviour 
{
	public Image userPic;
	
	public static ProfilePageUserPic Inst = null;

	private string _fbId;
	private string _uuid;
	private string _picId;

	private void Awake()
	{
		// A second instance destroys its own GameObject and leaves Inst pointing at the first.
		if (Inst != null)
		{
			Debug.LogError("Multiple instance of ProfilePageUserPic ...");
			Object.Destroy(gameObject);
			return;
		}
		Inst = this;
	}
	
	public string fbId
	{
		get { return _fbId; }
		set 
		{
			// Assigning the same value again does nothing, but assigning null while unset still
			// triggers a load.
			if ( _fbId == null || _fbId != value)
			{
				_fbId = value;
				userPic.GetComponent<UrlToUIImage>().GetSprite(FacebookUtil.GetProfileImgUrl(_fbId, "square"), delegate (Sprite sprite) {
					userPic.sprite = sprite;
					// Clears the material, while the portrait paths below set one from
					// ProfilePageData.
					userPic.material = null;
				});
			}
		}
	}

	public string uuid
	{
		get { return _uuid; }
		set 
		{
			if (_uuid == null || _uuid != value)
			{
				// Without ProfilePageNetwork.Inst the value is not stored, so the getter keeps
				// returning the previous uuid.
				if (ProfilePageNetwork.Inst != null)
				{
					_uuid = value;
					ProfilePageNetwork.Inst.GetInfoByPlayerId(_uuid, delegate(PlayerModel playerModel)
					{
						ProfilePageData profileData = ProfilePageData.Inst;
						if (profileData != null)
						{
							PortraitCollectionData.Inst.GetSpriteById(playerModel.picId, delegate(Sprite sprite) {
								// The image may be destroyed before the asynchronous callbacks
								// arrive; Unity's null check on destroyed objects covers that.
								if (userPic != null)
								{
									userPic.sprite = sprite;
									userPic.material = profileData.GetMaterial(userPic.sprite);
								}
							}, _fbId);							
						}
					});	
				}
			}
		}
	}

	public string picId
	{
		get { return _picId; }
		set 
		{
			if (_picId == null || _picId != value)
			{
				_picId = value;
				// The value is stored even when ProfilePageData.Inst is missing, but then no
				// sprite is loaded, and setting the same id again will not retry.
				if (ProfilePageData.Inst != null)
				{
					PortraitCollectionData.Inst.GetSpriteById(picId, delegate(Sprite sprite) {
						if (userPic != null)
						{
							userPic.sprite = sprite;
							userPic.material = ProfilePageData.Inst.GetMaterial(userPic.sprite);
						}
					}, _fbId);
				}
			}
		}
	}
	
}
