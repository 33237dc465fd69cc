using System.Collections.Generic;

/// <summary>
/// The player's Facebook friends that the social panels list.
/// </summary>
public class SocialManager
{
	private static SocialManager inst;

	public static SocialManager Inst
	{
		get
		{
			if (inst == null)
			{
				inst = new SocialManager();
			}
			return inst;
		}
	}

	public List<FriendData> friendsData = new List<FriendData>();
}
