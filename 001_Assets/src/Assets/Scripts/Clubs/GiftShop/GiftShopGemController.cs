/*
 * Fills the gem exchange list: Initialize creates one list item per config under content, in array
 * order, and each item sets itself up from its config id.
 */
using UnityEngine;

public class GiftShopGemController : MonoBehaviour {
	public Transform content;
	public GameObject gemListItemPrefab;
	
	public void Initialize(){
		GiftShopGemCfg[] gemCfgs = GiftShopGemCfgDB.Inst.gemCfgs;
		foreach (GiftShopGemCfg gemCfg in gemCfgs){
			CreateGemListItem(gemCfg);
		}
	}
	
	private void CreateGemListItem(GiftShopGemCfg gemCfg){
		GameObject obj = Instantiate(gemListItemPrefab);
		obj.transform.SetParent(content);
		// SetParent keeps the world position by default, so scale and local position are reset to
		// fit the list.
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;
		GiftShopExchangeListItem item = obj.GetComponent<GiftShopExchangeListItem>();
		item.Initialize(gemCfg.id);
	}
}
