/// <summary>
/// The kinds of reward a reward config (RewardCfgDB) hands out.
/// </summary>
public enum RewardType
{
	COIN,
	BOOSTER,
	CHEST,
	ENTRY_TICKET,
	WILD,
	RSB,
	VIP_PTS,
	MEDALLION,
	FREEPLAY_TIMER,
	TRIBUTE_TIMER,
	GEM,
	VOLCANO_CARD
}
