using System;
using System.Collections.Generic;

namespace Raltero.Api
{
	/// <summary>
	/// A factory to define actions to be invoked when
	/// a button is pressed in an announcement.
	/// </summary>
	public interface IRalteroAnnouncementActionFactory
	{
		/// <summary>
		/// An action to be invoked when the button action is "launch_game".
		/// The action parameters are:
		/// * i:string - the game id
		/// * clipboard:bool - flag to place the provided support code into the pasteboard
		/// * copy:string (optional) - the text to place into the pasteboard (clipboard must also be true)
		/// </summary>
		Action<Dictionary<string, object>> LaunchGameAction { get; }
		
		/// <summary>
		/// An action to be invoked when the button action is "launch_url".
		/// The action parameters are:
		/// * url:string - the url to launch
		/// </summary>
		/// <remarks>This action should usually result in the URL being launched externally.</remarks>
		Action<Dictionary<string, object>> LaunchUrlAction { get; }

		/// <summary>
		/// An action to be invoked when the button action is "purchase_product".
		/// The action parameters are:
		/// * i:string - the product id
		/// </summary>
		Action<Dictionary<string, object>> PurchaseProductAction { get; }

		/// <summary>
		/// An action to be invoked when the button action is "navigate_in_app".
		/// The action parameters are:
		/// * url:string - the in-app navigation URL
		/// </summary>
		Action<Dictionary<string, object>> NavigateInAppAction { get; }

		/// <summary>
		/// An action to be invoked when the button action is "award_tokens".
		/// The action parameters are:
		/// * amount:int - the number of tokens to award
		/// </summary>
		Action<Dictionary<string, object>> AwardTokensAction { get; }
	}
}
