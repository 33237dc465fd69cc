/// <summary>
/// Static localization keys for gift shop texts. They are passed to Text.Inst.TranslateIfContains
/// to get the displayed strings, and some results serve as format strings: GIFTSHOP_THANK_COINS
/// takes the coins per thank, and GIFTSHOP_PURCHASE_SUCCESS takes the bundle title. The fields are
/// public, non-readonly statics.
/// </summary>
public class GiftShopText {
    public static string GIFTSHOP_TITLE = "giftshop";
    public static string GIFTSHOP_START_UNLOCK = "giftsho_start_unlock";
    public static string GIFTSHOP_UNLOCK_DESC = "giftshop_unlock_desc";
    public static string GIFTSHOP_UNLOCK_FAIL_DESC = "giftshop_unlock_fail_desc";
    public static string GIFTSHOP_UNLOCK_SUCCESS_DESC = "giftshop_unlock_sucess_desc";
    public static string GIFTSHOP_UNLOCK = "giftshop_unlock";
    public static string GIFTSHOP_ACTIVATE = "giftshop_activate";
    public static string GIFTSHOP_TIME_LEFT = "giftshop_time_left";
    public static string GIFTSHOP_NEXT_IN = "giftshop_next_in";
    public static string GIFTSHOP_TIME_TO_COMPLETE = "giftshop_time_to_complete";
    public static string GIFTSHOP_THANK_COINS = "giftshop_thank_coins";
    public static string GIFTSHOP_RANDOM_CARDS = "giftshop_reward_card";
    public static string GIFTSHOP_PURCHASE_SUCCESS = "giftshop_purchase_success";
    public static string GIFTSHOP_NOT_ENABLED = "giftshop_not_enabled";
}
