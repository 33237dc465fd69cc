using System.Reflection;
using UnityEngine;

/// <summary>
/// The game's config root in the first scene: it holds the config DBs (ScriptableObjects) that the
/// *Cfg.Inst / *DB.Inst accessors hand out. A DB the scene leaves unset is read from the JSON file
/// Resources/TripeaksGlobals/&lt;field name&gt;.
/// </summary>
public class TripeaksGlobals : MonoBehaviour
{
	private const string ConfigFolder = "TripeaksGlobals/";

	public static TripeaksGlobals Inst { get; private set; }

	public AdsCfg adsCfg;

	public AnnouncementCfgCollection announcementCfgCollection;

	public BenefitsDBCfg benefitsDBCfg;

	public CardGlobals cardGlobals;

	public ClubABCfg clubAbCfg;

	public ClubPerksEventsCfg clubEventsCfg;

	public ClubPerksDBCfg clubPerksDBCfg;

	public ClubsCfg clubsCfg;

	public CollectionDataDB collectionDb;

	public DailyAnalyticsTrackerDB dailyAnalyticsTrackerDB;

	public DIPSCfg dipsCfg;

	public GenericDialogCfgDb genericDialogCfg;

	public GiftBoxDBCfg giftBoxDBCfg;

	public GiftShopDBCfg giftShopCfg;

	public GiftShopGemCfgDB giftShopGemCfgDB;

	public GiftShopProductGroupDB giftShopProductGroupDB;

	public DynamicBalancing globalDynamicBalancing;

	public GoalDataDB goalDb;

	public HoldCardConfig holdCardConfig;

	public HudCfg hudCfg;

	public InboxCfg inboxCfg;

	public InstallationDetectDb installationDetectionDb;

	public IslandCfg islandCfg;

	public IslandSectorCfgDB islandSectorCfgDB;

	public LeaderboardEventStaticDB leaderboardEventsDB;

	public ProfilePageNameChangeCfg nameChangeCfg;

	public PerkFtueCfgDB perkFtueDBCfg;

	public PlayfieldDataDB playfieldDataDB;

	public PoisTreasureConfig poisTreasureConfig;

	public RedStarBoosterConfig redstarCfg;

	public RewardCfgDB rewardCfg;

	public RisingTextFX risingTextPrefab;

	public ScoringTable scoringTable;

	public SegmentAggregationDB segmentAggregationDB;

	public SegmentConditionCfgDB segmentConditionCfgDB;

	public SegmentDB segmentDB;

	public SpecialOfferProductGroups specialOfferProductGroups;

	public StarterPackCfg starterPackCfg;

	public Vector3 streakBonusOffset;

	public ThreeOffersPopupCfgs threeOffersPopupCfgs;

	public TimerCfgDB timerCfgDB;

	public BonusFXTable tokenFXTable;

	public TokenStoreCfg tokenStoreCfg;

	public TopClubRewardCfgDB topClubRewardCfgDB;

	public TreasureShrineCfgDB treasureShrineCgfDB;

	public VIPEntrySeedingsCfgDB vipEntrySeedingsCfg;

	public VIPFaqCfgDB vipFaqCfg;

	public VIPLevelupCfgDB vipLevelUpCfg;

	public VolcanoCardCfg volcanoCardCfg;

	public TriPeaksWorldPurchaseConfigDB worldPurchaseConfigDB;

	void Awake()
	{
		Inst = this;
		LoadConfigs();
	}

	private void LoadConfigs()
	{
		foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (!typeof(ScriptableObject).IsAssignableFrom(field.FieldType) || (Object)field.GetValue(this) != null)
			{
				continue;
			}

			TextAsset data = Resources.Load<TextAsset>(ConfigFolder + field.Name);
			if (data != null)
			{
				ScriptableObject cfg = ScriptableObject.CreateInstance(field.FieldType);
				cfg.name = field.Name;
				JsonUtility.FromJsonOverwrite(data.text, cfg);
				field.SetValue(this, cfg);
			}
		}
	}
}
