/*
 * An asset that holds the configured announcements, reached through the globals object; the lookup
 * scans linearly and returns the first matching id or null.
 */
using UnityEngine;

[System.Serializable]
public class AnnouncementCfgCollection : ScriptableObject
{
	public static AnnouncementCfgCollection Inst { get { return TripeaksGlobals.Inst.announcementCfgCollection; } }

	public AnnouncementCfg[] announcements = new AnnouncementCfg[0];



	public AnnouncementCfg GetAnnouncementCfgById(string id)
	{
		foreach(AnnouncementCfg cfg in announcements)
		{
			if (cfg.id == id)
				return cfg;
		}

		return null;
	}
	
}
