//
// Keep the string key definition here
//

public class ClubsText
{
    /// <summary>
    /// Every field here is public static and not readonly, so any code can reassign it at runtime.
    /// Most values read as snake_case keys rather than display text.
    /// </summary>
    public static string NO_INTERNET_MSG = "club_internet_connection_error";
    public static string RECONNECT_LABEL = "reconnect_label";
    public static string GENERAL_CLUB_ERROR_TITLE = "general_club_error_title_label";
    public static string NO_RECOMMENDED_CLUB_MSG = "no_recommended_club_msg_label";
    public static string UNKNOWN_ERROR_MSG = "unknown_error_msg_label";
    public static string FACEBOOK_GETNAME_ERROR_TITLE = "facebook_getname_error_title_label";
    public static string FACEBOOK_GETNAME_ERROR_MSG = "facebook_getname_error_msg_label";
    public static string TIMEOUT_TITLE = "timeout_title_label";
    public static string TIMEOUT_MSG = "timeout_msg_label";
    public static string SERVER_BUSY_MSG = "server_busy_msg_label";
    public static string CLUB_TO_JOIN_NON_EXIST = "club_to_join_non_exist_label";
    public static string CLUB_NON_EXIST = "club_non_exist_label";
    public static string CLUB_TO_JOIN_FULL = "club_to_join_full_label";
    public static string CLUB_NOT_ENABLE = "club_not_enable";
    /// <summary>
    /// Holds a literal English sentence, not a snake_case key like its neighbours.
    /// </summary>
    public static string CLUB_INVITE_ONLY = "Sorry, the club you want to join is invite only.";
    public static string MEMBER_ALREADY_JOINED = "member_already_joined_label";
    public static string MEMBER_ALREADY_LEFT = "member_already_left_label";
    public static string CREATE_MISSING_INFO = "create_missing_info_label";
    public static string CREATE_NOT_ENOUGH_COINS = "create_not_enough_coins_label";
    public static string CLUB_NOT_FOUND = "club_not_found_label";
    public static string CLUB_AUTH_FAIL_MANAGE = "club_auth_fail_manage_label";
    public static string CLUB_AUTH_FAIL_PROMOTE = "club_auth_fail_promote_label";
    public static string CLUB_PROMOTE_INVALID = "club_promote_invalid_label";
    public static string CLUB_AUTH_FAIL_KICK = "club_auth_fail_kick_label";
    public static string CLUB_MEMBER_CLUB_MISMATCH = "club_member_club_mismatch_label";
    public static string CLUB_JOIN_NOT_QUALIFIED = "club_join_not_qualified_label";
    public static string CLUB_NAME_BAD_WORD_SINGLE = "club_name_bad_word_single_label";
    public static string CLUB_NAME_BAD_WORD_PLURAL = "club_name_bad_word_plural_label";
    public static string CLUB_MOTTO_BAD_WORD_SINGLE = "club_motto_bad_word_single_label";
    public static string CLUB_MOTTO_BAD_WORD_PLURAL = "club_motto_bad_word_plural_label";
    /// <summary>
    /// These three values differ only by their numeric suffix, as do the three request error values
    /// below.
    /// </summary>
    public static string CLUB_MGMT_PLAYER_ERROR1 = "club_mgmt_player_error1";
    public static string CLUB_MGMT_PLAYER_ERROR2 = "club_mgmt_player_error2";
    public static string CLUB_MGMT_PLAYER_ERROR3 = "club_mgmt_player_error3";
    public static string CLUB_MGMT_MGR_ERROR = "club_mgmt_manager_error";
    public static string CLUB_MGMT_NOT_EXISTS = "club_mgmt_exists_error";
    public static string CLUB_MGMT_CLUB_FULL = "club_mgmt_club_full_error2";

    public static string CLUB_MGMT_REQ_ERROR1 = "club_mgmt_req_error1";
    public static string CLUB_MGMT_REQ_ERROR2 = "club_mgmt_req_error2";
    public static string CLUB_MGMT_REQ_ERROR3 = "club_mgmt_req_error3";

    public static string REWARD_NOT_FOUND = "reward_not_found";
    public static string REWARD_NOT_AVAILABLE = "reward_not_available";

    public static string GENERAL_CLUB_SUCCESS_TITLE = "general_club_success_title_label";
    public static string JOIN_CLUB_SUCCESS_MSG = "join_club_success_msg_label";
    public static string CREATE_CLUB_SUCCESS_MSG = "create_club_success_msg_label";
    public static string JOIN_CREATE_CONFIRM_BTN_MSG = "join_club_confirm_btn_msg_label";
    public static string LEAVE_CONFIRM_MSG = "leave_confirm_msg_label";
    public static string OWNER_LEAVE_CONFIRM_MSG = "owner_leave_confirm_msg_label";

    public static string LEAVE_TITLE = "leave_title_label";
    public static string LEAVE_SUCCESS_MSG = "leave_success_msg_label";

    public static string CLUB_OWNER = "club_owner_label";
    public static string CLUB_MEMBER = "club_member_label";
    public static string CLUB_MANAGE_SUCCESS = "club_manage_success_label";
    public static string CLUB_PROMOTION_SUCCESS = "club_promotion_success_label";
    public static string CLUB_KICK_SUCCESS = "club_kick_success_label";

    public static string CLUB_KICK_NOTIFY = "club_kick_notify";
    public static string CLUB_KICK_NOTIFY_CLUBNAME = "club_kick_notify_clubname";

    public static string CLUB_FB_REC_ONE_FRD = "club_fb_rec_one_frd";
    public static string CLUB_FB_REC_TWO_FRD = "club_fb_rec_two_frd";
    public static string CLUB_FB_REC_MORE_FRD = "club_fb_rec_more_frd";

    public static string CLUB_INBOX_GENERIC_TITLE_SUCCESS = "club_mgmt_generic_title_success";
    public static string CLUB_INBOX_RECOMMEND_SUCCESS = "club_mgmt_generic_rec_success";
    public static string CLUB_INBOX_JOIN_SUCCESS = "club_mgmt_generic_join_success";
    public static string CLUB_INBOX_INVITE_SENT_SUCCESS = "club_mgmt_generic_invite_success";
    public static string CLUB_INBOX_RECOMMEND_SENT_SUCCESS = "club_mgmt_generic_reco_success";
    public static string CLUB_INBOX_REQUEST_JOIN = "club_mgmt_inbox_request";
    /// <summary>
    /// Each V2 field holds its own key ending in "_v2", so the original and V2 texts exist side by
    /// side under separate keys.
    /// </summary>
    public static string CLUB_INBOX_REQUEST_JOIN_V2 = "club_mgmt_inbox_request_v2";
    public static string CLUB_INBOX_REQUEST_JOIN_WITH_REF = "club_mgmt_inbox_recommends";
    public static string CLUB_INBOX_REQUEST_JOIN_WITH_REF_V2 = "club_mgmt_inbox_recommends_v2";
    public static string CLUB_INBOX_INVITE = "club_mgmt_inbox_invite";
    public static string CLUB_INBOX_INVITE_V2 = "club_mgmt_inbox_invite_v2";
    public static string CLUB_INBOX_PENDING = "club_mgmt_inbox_pending";
    public static string CLUB_INBOX_RECTOCLUB = "club_mgmt_inbox_recoToClub";
    public static string CLUB_INBOX_RECTOCLUB_V2 = "club_mgmt_inbox_recoToClub_v2";
    public static string CLUB_INBOX_RECCONFIRM = "club_mgmt_inbox_recoConfirm";
    public static string CLUB_INBOX_COMBINED_MSG = "club_mgmt_inbox_combined_msg";
    public static string CLUB_INBOX_COMBINED_B_MSG = "club_mgmt_inbox_combined_b_msg";
    public static string CLUB_INBOX_REJECT = "club_mgmt_inbox_rejected";

    public static string CLUB_HOUSE_LEVEL_REQ_TITLE = "club_house_level_req_title_label";
    public static string CLUB_HOUSE_LEVEL_REQ_MSG = "club_house_level_req_msg_label";

    public static string CLUB_ENTRY_BANNER_TITLE = "club_entry_banner_title";
    public static string CLUB_ENTRY_BANNER_SUBTITLE = "club_entry_banner_subtitle";

    public static string BTN_JOIN_CLUB = "btn_join_club";
    public static string BTN_REQUEST_CLUB = "btn_request_club";
    public static string BTN_FIND_CLUB = "btn_find_club";
    public static string BTN_CREATE_CLUB = "btn_create_club";
    public static string COMPLETE_ISLAND_MSG = "complete_island_msg";
    public static string COMPLETE_LEVEL_TO_CREATE_MSG = "complete_level_msg";
    /// <summary>
    /// Same value as BTN_JOIN_CLUB, so both fields resolve to one entry.
    /// </summary>
    public static string BTN_INVITE_CLUB = "btn_join_club";
    public static string BTN_RECOMMEND_CLUB = "btn_recommend_club";

    public static string TAB_RECOMMEND_LABEL = "tab_recommend_label";
    public static string TAB_FRIEND_LABEL = "tab_friend_label";
    /// <summary>
    /// Uses a key with the "socialui" prefix rather than a club-specific one.
    /// </summary>
    public static string TAB_SEARCH_LABEL = "socialui_search";
    public static string MEMBER_LABEL = "member_label";
    public static string ISLAND_LABEL = "island_label";
    public static string MEMBERSHIP_LABEL = "membership_label";
    public static string MEMBERSHIP_INVITE = "membership_invite_only";
    public static string MEMBERSHIP_PUBLIC = "membership_public";
    public static string TAP_BROWSE_LABEL = "tap_browse_label";

    public static string CLUB_ICON_LABEL = "club_icon_label";
    public static string CLUB_NAME_LABEL = "club_name_label";
    public static string CLUB_MOTTO_LABEL = "club_motto_label";
    public static string MIN_ISLAND_LABEL = "min_island_label";
    public static string ENTER_CLUB_NAME = "enter_club_name";
    public static string ENTER_CLUB_MOTTO = "enter_club_motto";
    public static string COST_LABEL = "cost_label";
    public static string CLUB_CREATION_DATA_LOSS = "club_creation_data_loss_label";
    public static string CLUB_CREATION_NAME_SHORT = "club_creation_name_short_label";
    public static string CLUB_CREATION_MOTTO_SHORT = "club_creation_motto_short_label";


    public static string TAP_MEMBER_LABEL = "tap_member_label";
    public static string PROMOTE_LABEL = "promote_label";
    public static string KICK_LABEL = "kick_label";
    public static string MUTE_LABEL = "mute_label";
    public static string LEAVE_LABEL = "leave_label";
    public static string MANAGE_LABEL = "manage_label";
    public static string KICK_MEMBER_CONFIRM = "kick_member_confirm_label";
    public static string PROMOTE_MEMBER_CONFIRM = "promote_member_confirm_label";

    /// <summary>
    /// Four keys, one per idle-time unit from active through days.
    /// </summary>
    public static string IDLE_TIME_ACTIVE = "idle_time_active";
    public static string IDLE_TIME_MINUTES = "idle_time_minutes";
    public static string IDLE_TIME_HOURS = "idle_time_hours";
    public static string IDLE_TIME_DAYS = "idle_time_days";

    public static string CLUB_KICK_LIMIT_TITLE = "title_kickLimit";
    public static string CLUB_KICK_LIMIT_BODY = "content_kickLimit";

    public static string EVENT_TIME_REMAINING = "time_left";
    public static string EVENT_START_IN = "time_to_next_event";

    public static string PERK_MAIN_REMAINING_TIME = "perk_main_remaining_time";
    /// <summary>
    /// Five difficulty keys, numbered 1 to 5, one per level.
    /// </summary>
    public static string PERK_DIFFICULTY_LEVEL_1 = "perk_difficulty_1";
    public static string PERK_DIFFICULTY_LEVEL_2 = "perk_difficulty_2";
    public static string PERK_DIFFICULTY_LEVEL_3 = "perk_difficulty_3";
    public static string PERK_DIFFICULTY_LEVEL_4 = "perk_difficulty_4";
    public static string PERK_DIFFICULTY_LEVEL_5 = "perk_difficulty_5";
    public static string PERK_VOLCANO_ERUPTION_TITLE = "perk_volcano_eruption_title";
    public static string PERK_VOLCANO_ERUPTION = "perk_volcano_eruption";
    public static string PERK_NO_ACTIVE_EVENT = "perk_no_active_event";
    public static string PERK_DAILY_PERK_ALREADY_CLAIMED = "perk_daily_perk_already_claimed";
    public static string PERK_VOLCANO_COUNTER = "perk_volcano_counter";
    public static string PERK_WAIT_NEXT_EVENT = "perk_wait_next_event";

    public static string NEW_SYSTEM_MESSAGE_TYPE = "inbox_upgrade_client";
    public static string NEW_SYSTEM_MESSAGE_BTN_TEXT = "upgrade";
    /// <summary>
    /// Literal text, not a key.
    /// </summary>
    public static string UNKNOWN_CHAT_MESSAGE_TYPE = "Unknown message type!";
    
    public static string CLUB_FEATURE_UNLOCKED_HEADER = "club_unlock_header";
    public static string CLUB_FEATURE_UNLOCKED = "club_unlock_message";

    /// <summary>
    /// These three values are literal English sentences, not keys.
    /// </summary>
    public static string CLUB_GIFT_ALREADY_THANKED = "You already thanked this person!";
    public static string CLUB_GIFT_NOT_FOUND = "Can't find the gift you tried to thank to!";
    public static string CLUB_GIFT_CHAT_MSG = "Sent you a gift!";

    /// <summary>
    /// Holds the literal label "Top 50", not a key.
    /// </summary>
    public static string CLUB_TOP5_BTN = "Top 50";

    public static string CLUB_LEAVE_JOIN_TITLE = "club_leave_join_title";
    public static string CLUB_LEAVE_JOIN_MSG = "club_leave_join_msg";
    public static string CLUB_LEAVE_MSG = "club_leave_msg";
    public static string CLUB_LEAVE_TITLE = "club_leave_title";

    public static string CLUB_OWNER_LEAVE_MSG = "club_owner_leave_msg";
    public static string CLUB_OWNER_LEAVE_JOIN_MSG = "club_owner_leave_join_msg";
    public static string CLUB_OWNER_LEAVE_TITLE = "club_owner_leave_title";

    /// <summary>
    /// The three competition event messages below are literal English sentences, not keys.
    /// </summary>
    public static string CLUB_NO_COMP_EVENT = "Please be patient for next event!";
    public static string CLUB_COMP_EVENT_ONGOING = "Current competition event is still ongoing!";
    public static string CLUB_COMP_EVENT_SIGNUP_EXPIRED = "Current competition is no longer accepting participants!";
}
