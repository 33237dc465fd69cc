using System.Collections.Generic;

/// <summary>
/// A Facebook friend as the social panels list it: its Graph entry (id, name, picture ...).
/// </summary>
public class FriendData
{
	public string id;
	public Dictionary<string, object> dict;

	// the friend has a picture of its own (not Facebook's blank silhouette)
	public bool HasImage
	{
		get
		{
			object picture;
			if (dict == null || !dict.TryGetValue("picture", out picture))
			{
				return false;
			}
			var pictureDict = picture as Dictionary<string, object>;
			object data;
			if (pictureDict == null || !pictureDict.TryGetValue("data", out data))
			{
				return false;
			}
			var dataDict = data as Dictionary<string, object>;
			object silhouette;
			return dataDict != null && dataDict.TryGetValue("is_silhouette", out silhouette) && !(bool)silhouette;
		}
	}
}
