using System.Collections.Generic;
using Raltero.Api;

namespace Ixviro.V1_1
{
	/// <summary>
	/// What the game knows of the signed-in Raltero user's spending: set when a purchase goes through, cleared when a user signs in or out.
	/// </summary>
	public static class RalteroUserInfo
	{
		static Dictionary<string, bool> isPayerOverrides = new Dictionary<string, bool>();

		public static void SetIsPayerOverride(bool isPayer, IUser user)
		{
			if (user != null)
			{
				isPayerOverrides[user.UserID] = isPayer;
			}
		}

		public static bool IsPayer(IUser user)
		{
			bool isPayer;
			return user != null && isPayerOverrides.TryGetValue(user.UserID, out isPayer) && isPayer;
		}

		public static bool IsPayer()
		{
			return IsPayer(RalteroApplication.Instance.ActiveUser);
		}

		public static float DaysSinceInstall()
		{
			return PlayerData.GetPlayerData().GetDaysSinceInstall();
		}

		// the game keeps no purchase amounts: only whether the user paid
		public static float DollarsPayed()
		{
			return 0f;
		}
	}
}
