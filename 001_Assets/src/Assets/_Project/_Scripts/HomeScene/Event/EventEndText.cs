/*
 * Holds named string keys for an end-of-show sequence in three groups: four start keys, a name
 * call-out key with three winner variants, and perk-show keys with several outcome variants and
 * two closing keys. The class has no behaviour of its own, and callers read the keys through its
 * static fields, so no instance of the component is needed to use them.
 */
using UnityEngine;

public class EventEndText : MonoBehaviour
{
    public static string ENDSHOW_START_01 = "endShow_start_01";
    public static string ENDSHOW_START_02 = "endShow_start_02";
    public static string ENDSHOW_START_03 = "endShow_start_03";
    public static string ENDSHOW_START_04 = "endShow_start_04";

    public static string ENDSHOW_NAME_CALLOUT = "endShow_nameCallOut";
    public static string ENDSHOW_NAME_CALLOUT_WINNER_01 = "endShow_nameCallOutWinner_1";
    public static string ENDSHOW_NAME_CALLOUT_WINNER_02 = "endShow_nameCallOutWinner_2";
    public static string ENDSHOW_NAME_CALLOUT_WINNER_03 = "endShow_nameCallOutWinner_3";

    public static string ENDSHOW_PERKSHOW_01 = "endShow_perkShow_01";
    public static string ENDSHOW_PERKSHOW_ERUPTED_01 = "endShow_perkShow_erupted_01";
    public static string ENDSHOW_PERKSHOW_ERUPTED_02 = "endShow_perkShow_erupted_02";
    public static string ENDSHOW_PERKSHOW_NONE_01 = "endShow_perkShow_none_01";
    public static string ENDSHOW_PERKSHOW_CONSILATION_01 = "endShow_perkShow_consilation_01";
    public static string ENDSHOW_PERKSHOW_END_01 = "endShow_perkShow_endShow_01a";
    public static string ENDSHOW_PERKSHOW_END_02 = "endShow_perkShow_endShow_02";
}
