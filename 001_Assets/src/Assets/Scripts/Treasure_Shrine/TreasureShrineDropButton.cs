/*
 * Shows the cost of the next drop. While any medallions are held, it shows their count; otherwise
 * it shows the configured coin cost with group separators, such as 5000 as "5,000" in en-US. The
 * drop hooks play the add sound and the release animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class TreasureShrineDropButton : MonoBehaviour
{
	public GameObject coinCostObj;
	public GameObject medallionCostObj;
	public UnityEngine.UI.Text coinText;
	public UnityEngine.UI.Text medallionText;
	
	public Animator btnAnim;

	public void RefreshDisplay()
	{
		int medallionCount = StoreInventory.Inst.tsMedallionCount.Data;
		if ( medallionCount > 0 )
		{
			medallionCostObj.SetActive(true);
			coinCostObj.SetActive(false);
			medallionText.text = medallionCount.ToString();
		}
		else
		{
			medallionCostObj.SetActive(false);
			coinCostObj.SetActive(true);
			int coinCost = TreasureShrineCfgDB.Inst.GetCoinCost();
			coinText.text = coinCost.ToString("N0");
		}
	}
	
	public void OnDropStart()
	{
		Jukebox.Inst.PlaySFX("sfx_tShrine_add_medallion", 1.0f);
	}
	
	public void OnDropFinish()
	{
		btnAnim.Play("btns_release");
	}
}
