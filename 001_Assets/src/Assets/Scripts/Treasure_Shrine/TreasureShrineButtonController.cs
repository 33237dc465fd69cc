/*
 * Opens the treasure shrine from a menu button and shows the medallion count, the jackpot amount
 * and a badge. Awake registers the first instance as Inst and hides the badge and jackpot text.
 * UpdateButtonInfo then fills them from StoreInventory and TreasureShrineCfgDB.
 */
using Raltero.Api;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.UI;

public class TreasureShrineButtonController : MonoBehaviour
{
	public FreeCoinsUIController freeCoinsCtrl;
	public UnityEngine.UI.Text jackpotAmount;
	public UnityEngine.UI.Text numMedallions;
	public GameObject redBadge;
	public GameObject jackpotText;
	
	public static TreasureShrineButtonController Inst;
	
	private void Awake()
	{
		if ( Inst == null )
		{
			Inst =  this;
		}
		
		if ( redBadge != null )
		{
			redBadge.SetActive(false);
		}
		
		if ( jackpotText != null )
		{
			jackpotText.SetActive(false);
		}
	}
	
	void Destroy()
	{
		if ( Inst != null )
		{
			Inst = null;
		}
	}
	
	public void OnClicked()
	{
		// The callback reads TreasureShrineUIController.Inst, so it relies on UseType having that
		// instance ready before it runs.
		PrefabInstance.UseType<TreasureShrineUIController>(() => TreasureShrineUIController.Inst, delegate
			{
				freeCoinsCtrl.Hide();
				TreasureShrineUIController.Inst.TryShow();

				TripeaksAnalyticsV2.SendUIEvent("treasure_shrine", "btn_clicked", string.Empty, string.Empty, string.Empty, StoreInventory.Inst.tsMedallionCount.Data);
			});
	}
	
	public void UpdateButtonInfo()
	{
		numMedallions.text = StoreInventory.Inst.tsMedallionCount.Data.ToString();
		jackpotAmount.text = TreasureShrineCfgDB.Inst.GetJackpotAmount();
		// The badge shows only while at least one medallion is held.
		redBadge.SetActive(StoreInventory.Inst.tsMedallionCount.Data > 0);
		jackpotText.SetActive(true);
	}
}
