/// <summary>
/// Static string fields holding the text keys for the inbox's daily bonus, club perk, event end,
/// upgrade, collect, join club, gift and thank messages. The values are identifiers rather than
/// display text. The fields are mutable statics rather than constants, so any code can reassign
/// them.
/// </summary>
public class InboxText
{
	public static string DAILY_BONUS = "daily_bonus";
	public static string DAILY_PERKS = "daily_perks";
		
	public static string DAILY_BONUS_DESC1 = "daily_bonus_desc_1";

	public static string PERK_DAILY_REWARDS_DESC = "daily_perk_bonus_desc";
	public static string PERK_DAILY_ERUPTED_DESC = "daily_perk_bonus_erupted";
	public static string PERK_DAILY_NOEVENT_DESC = "daily_perk_bonus_no_event";
	public static string PERK_DAILY_NONE_COMPLETE_DESC = "daily_perk_bonus_none_completed";
	public static string PERK_DAILY_GENERAL_DESC = "daily_perk_bonus_desc_general";
	public static string PERK_DAILY_AD_DESC = "daily_perk_bonus_benefits";

	public static string PERK_DAILY_TITLE = "daily_club_perks";
	public static string REWARDS_NOT_QUALIFIED = "reward_not_available";

	public static string EVENTEND_TITLE = "eventend_title";
	public static string EVENTEND_DESC = "eventend_desc";

	public static string INBOX_UPGRADE_CLIENT = "inbox_upgrade_client";
	public static string UPGRADE = "upgrade";


	public static string BTN_COLLECT = "collect_text";
	public static string JOIN_CLUB_TITLE = "daily_perk_bonus_join_club_old";
	public static string JOIN_CLUB_MSG = "daily_perk_bonus_join_club_msg";

	public static string GOT_A_GIFT = "got_a_gift";
	public static string GOT_GIFTBOX = "got_giftbox";

	public static string THANK_MSG = "thank_msg";
	public static string THANK_MSG_COMBINED = "thank_msg_combined";
}
