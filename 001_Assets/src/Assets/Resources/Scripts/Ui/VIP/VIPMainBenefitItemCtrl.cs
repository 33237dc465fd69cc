using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Main controller for displaying the benefit item within the VIPMain Page
/// </summary>
public class VIPMainBenefitItemCtrl : MonoBehaviour {
    
    public UnityEngine.UI.Text benefitText;
    public GameObject star;
    public GameObject clock;

    public Material newVIPBenefitMat;
    private Material oldVIPBenefitMat; //different vip benefits can have different colors based on the last access playtime

    public void SetBenefitPrefabItem(string benefitId, VIPMainBenefitType type, VIPMainController.BenefitDiff diff) {
        
        //We will assume this text item is always set. Benefit Id is the key and only key that can be used to fetch benefitConfig
        BenefitCfg cfg = BenefitsDBCfg.Inst.GetBenefitCfgById(benefitId);
        if (cfg != null) {

            SetMaterial (diff);
            InlinePicText.DrawLocalizedText(benefitText, cfg.GetDescription ());
        }

        switch (type)
        {
            case VIPMainBenefitType.CURR_LEVEL_BASIC:
                star.SetActive (true);
                clock.SetActive (false);
                break;

            case VIPMainBenefitType.CURR_LEVEL_PREMIUM:
                star.SetActive (false);
                clock.SetActive (true);
                break;

            case VIPMainBenefitType.NEXT_LEVEL_BASIC:
                star.SetActive (true);
                clock.SetActive (false);
                break;

            case VIPMainBenefitType.NEXT_LEVEL_PREMIUM:
                star.SetActive (false);
                clock.SetActive (true);
                break;
        }
    }

    public void SetBenefitsForOverview (string benefitId, VIPOverviewBenefitType type, VIPMainController.BenefitDiff diff)
	{
		//We will assume this text item is always set. Benefit Id is the key and only key that can be used to fetch benefitConfig
		BenefitCfg cfg = BenefitsDBCfg.Inst.GetBenefitCfgById(benefitId);
		if (cfg != null) {
            SetMaterial(diff);

			InlinePicText.DrawLocalizedText(benefitText, cfg.GetDescription ());

			switch (type)
			{
		        case VIPOverviewBenefitType.BASIC_BENEFITS:
					star.SetActive (true);
					clock.SetActive (false);
					break;

    			case VIPOverviewBenefitType.PREMIUM_BENEFITS:
					star.SetActive (false);
					clock.SetActive (true);
					break;
			}
		}
	}

    private void SetMaterial(VIPMainController.BenefitDiff diff) {
        Material currMat = benefitText.material;
        
        if (!diff.IsDefault) {
            if (currMat != newVIPBenefitMat) {
                oldVIPBenefitMat = currMat;
                benefitText.material = newVIPBenefitMat;
            }
        }    
        else {
            if (currMat != oldVIPBenefitMat && oldVIPBenefitMat) { 
                benefitText.material = oldVIPBenefitMat;
            }
        
        }
    
    }
}
