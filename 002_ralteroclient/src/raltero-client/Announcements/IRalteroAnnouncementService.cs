using Raltero.Utils;
using UnityEngine;

namespace Raltero.Api
{
	/// <summary>
	/// A service that presents RALTERO announcements in custom UI dialogues.
	/// </summary>
	public interface IRalteroAnnouncementService
	{
		/// <summary>
		/// Show announcements using the given prefab factory.
		/// </summary>
		/// <param name="prefabFactory">The prefab factory is used to
		/// reference prefab objects for the core announcement view and the
		/// optional content view.</param>
		/// <param name="actionFactory">The action factory is used to return
		/// delegates that are called when action buttons are pressed.</param>
		/// <param name="completionHandler">The completion handler is called
		/// to indicate that all announcement views have been dismissed.</param>
		void PresentAnnouncements(IRalteroAnnouncementPrefabFactory prefabFactory, IRalteroAnnouncementActionFactory actionFactory, AsyncResultHandler<bool> completionHandler);

		/// <summary>
		/// Registers an announcement completion handler.
		/// </summary>
		/// <param name="completionHandler">The completion handler is called
		/// to indicate that all announcement views have been dismissed.</param>
		void RegisterAnnouncementsCompletionHandler(AsyncResultHandler<bool> completionHandler);

		/// <summary>
		/// Unregisters an announcement completion handler.
		/// </summary>
		/// <param name="completionHandler">The previously-registered completion handler to remove.</param>
		void UnRegisterAnnouncementsCompletionHandler(AsyncResultHandler<bool> completionHandler);
	}
}
