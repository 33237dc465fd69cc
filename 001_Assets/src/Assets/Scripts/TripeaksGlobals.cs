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

	public BenefitsDBCfg benefitsDBCfg;

	public ClubABCfg clubAbCfg;

	public ClubPerksDBCfg clubPerksDBCfg;

	public ClubsCfg clubsCfg;

	public DailyAnalyticsTrackerDB dailyAnalyticsTrackerDB;

	public GiftShopGemCfgDB giftShopGemCfgDB;

	public GiftShopProductGroupDB giftShopProductGroupDB;

	public InboxCfg inboxCfg;

	public InstallationDetectDb installationDetectionDb;

	public IslandSectorCfgDB islandSectorCfgDB;

	public ProfilePageNameChangeCfg nameChangeCfg;

	public PoisTreasureConfig poisTreasureConfig;

	public SpecialOfferProductGroups specialOfferProductGroups;

	public ThreeOffersPopupCfgs threeOffersPopupCfgs;

	public TokenStoreCfg tokenStoreCfg;

	public TopClubRewardCfgDB topClubRewardCfgDB;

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
