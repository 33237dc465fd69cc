using UnityEngine;

namespace Raltero.Api
{
	/// <summary>
	/// A view for presenting an announcement dialog, typically
	/// instantiated for RALTERO announcements.
	/// </summary>
	public interface IRalteroAnnouncementView
	{
		void Setup(IRalteroAnnouncement announcement, Texture2D image);
	}
}
