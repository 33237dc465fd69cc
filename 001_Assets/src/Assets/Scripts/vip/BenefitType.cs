public class BenefitTypeHelper
{
    public static string GetCategory(BenefitType benefitType)
    {
        string category = null;

        switch (benefitType)
        {
            case BenefitType.ADD_GAME_TIMER:
                category = "gameplay";
                break;
            case BenefitType.CLUB_POINT_BOOSTER:
                category = "club_points";
                break;
            case BenefitType.DAILY_ALOHA_POINT:
                category = "vip_points";
                break;
            case BenefitType.DAILY_BOOSTER:
                category = "inventory";
                break;
            case BenefitType.DAILY_CLUB_COINS:
                category = "coins";
                break;
            case BenefitType.DAILY_COIN_VIP:
                category = "coins";
                break;
            case BenefitType.DAILY_FREE_PLAYS:
                category = "inventory";
                break;
            case BenefitType.DAILY_GIFT_BOX:
                category = "inventory";
                break;
            case BenefitType.DAILY_RSB:
                category = "inventory";
                break;
            case BenefitType.DAILY_WILD_CARD:
                category = "inventory";
                break;
            case BenefitType.GOLDEN_TIKI_FIRST:
                category = "gameplay";
                break;
            case BenefitType.HOLD_CARD:
                category = "gameplay";
                break;
            case BenefitType.MULT_BOOSTER_COST:
                category = "coins";
                break;
            case BenefitType.MULT_COIN_PACK:
                category = "coins";
                break;
            case BenefitType.MULT_COMPLETION_BONUS:
                category = "coins";
                break;
            case BenefitType.MULT_DAILY_LOGIN_COINS:
                category = "coins";
                break;
            case BenefitType.MULT_ENTRY_COST:
                category = "coins";
                break;
            case BenefitType.MULT_FREE_COINS:
                category = "coins";
                break;
            case BenefitType.MULT_MORE_CARDS_COST:
                category = "coins";
                break;
            case BenefitType.MULT_STREAK_BONUS:
                category = "coins";
                break;
            case BenefitType.MULT_UNDO_COST:
                category = "coins";
                break;
            case BenefitType.NEW_WORLD_ACCESS:
                category = "world_access";
                break;
            case BenefitType.PORTRAIT_UNLOCK:
                category = "portraits";
                break;
            case BenefitType.QUEST_SLOT:
                category = "quests";
                break;
            case BenefitType.VIP_TIMER:
                category = "vip_time";
                break;
            case BenefitType.RANDOM_BOOSTER:
                category = "inventory";
                break;
            case BenefitType.FREEPLAY_TIMER:
                category = "freeplay_timer";
                break;
            case BenefitType.TRIBUTE_TIMER:
                category = "tribute_timer";
                break;
            case BenefitType.GEM:
                category = "gem";
                break;
        }

        return category;
    }
}
