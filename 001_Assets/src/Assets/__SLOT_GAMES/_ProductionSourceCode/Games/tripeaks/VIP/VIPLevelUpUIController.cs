/*
 * Runs the VIP level-up screen as a single-instance UI panel. When showing starts,
 * VIPMainController fills the benefits controller. StartLevelUpSeq hides the sequence controller's
 * exit button, checks goal progress for the new level, and then plays the level-up animation as a
 * RealTime sequence. When hiding finishes, the panel marks itself hidden, which ends WaitForHide.
 * It also destroys the perk items under the next-level benefit containers, so the next show starts
 * with empty containers.
 */
using UnityEngine;
using System.Collections;
using Ixviro.V1_1;
using System.Collections.Generic;

public class VIPLevelUpUIController : UIBaseController {

	public static VIPLevelUpUIController Inst;

	public VIPMainBenefitsController benefitsController;

	private bool isHidden = false;
		

	/// <summary>
	/// Same loading helper as the other VIP panels: the callback receives Inst once it exists.
	/// </summary>
	public static void LoadAndCall( Delegates.Action<VIPLevelUpUIController> action, bool callOnFailure=false, bool activityIndicator=true ) {
		PrefabInstance.UseType<VIPLevelUpUIController>( delegate() { return VIPLevelUpUIController.Inst != null; }, 
			delegate() { action( VIPLevelUpUIController.Inst ); }, callOnFailure, activityIndicator, 0 );
	}
	
	/// <summary>
	/// A duplicate destroys only this component, not its GameObject, and still sets the canvas
	/// camera.
	/// </summary>
	void Awake() {
		if (Inst == null){
			Inst = this;
				
		} else {
			Destroy(this);
		}
        
		this.gameObject.GetComponent<Canvas> ().worldCamera = Camera.main;
	}

	void OnDestroy() {
		if (Inst == this) {
			Inst = null;
		}
	}

	protected override void OnDidStartShow () {
		base.OnDidStartShow ();

		ProcessLevelUpBenefits ();
	}

	/// <summary>
	/// Resets isHidden so that a WaitForHide started after this call waits for the next hide; does
	/// nothing when no sequence controller exists.
	/// </summary>
	public void StartLevelUpSeq(int fromlevel, int tolevel) {
		isHidden = false;

		if (VIPLevelUpSequenceController.Inst != null) {
			VIPLevelUpSequenceController.Inst.exitButton.SetActive (false);

			UpdateMgr.InstGuaranteed.StartSequence(null, LevelUpShow(fromlevel, tolevel), SequenceType.RealTime);
		}

	}

	IEnumerator LevelUpShow(int fromLevel, int toLevel) {

		VIPLevelGoalData.CheckProgress (toLevel);

		// Runs the show on the sequence controller's GameObject and yields until that sequence
		// returns.
		yield return UpdateMgr.Inst.StartSequence (VIPLevelUpSequenceController.Inst.gameObject, VIPLevelUpSequenceController.Inst.DoStartLevelUpShow (fromLevel, toLevel));
		
		yield break;
	}

	protected override void OnDidFinishShow () {
		base.OnDidFinishShow ();
	}
	
	protected override void OnDidStartHide () {
		base.OnDidStartHide ();
	}
	
	protected override void OnDidFinishHide () {
		base.OnDidFinishHide ();

		isHidden = true;


		RemoveChildItems ();
	}

	/// <summary>
	/// Yields each frame until OnDidFinishHide sets isHidden, and stops early once this component
	/// has been destroyed.
	/// </summary>
	public IEnumerator WaitForHide() {
		while (!isHidden) {
			if(!this) {
				yield break;
			}

			yield return null;
		}
	}



	private void ProcessLevelUpBenefits() {

		if (benefitsController != null && VIPMainController.Inst!=null) {

	
			VIPMainController.Inst.SetupMainBenefits (benefitsController, null, null, null, false, false, true);

		}
		
	}

	private void RemoveChildItems() {
		//first remove items, but not the parent

		if (benefitsController != null) {

			Transform currBasicBenefitsTransf = null;
			Transform currPremiumBenefitsTransf = null;

			if(benefitsController.nextLevelBasicBenefitsObj!=null)
				currBasicBenefitsTransf = benefitsController.nextLevelBasicBenefitsObj.transform;
			if(benefitsController.nextLevelPremiumBenefitsObj!=null)
				currPremiumBenefitsTransf = benefitsController.nextLevelPremiumBenefitsObj.transform;


			if(currBasicBenefitsTransf!=null) {
				// GetComponentsInChildren also returns the container itself, but only objects
				// tagged vipperkitem are destroyed, so the container survives.
				Transform[] children = currBasicBenefitsTransf.GetComponentsInChildren<Transform>();
				foreach(Transform child in children) {
					if(child.tag == "vipperkitem") {
						Destroy(child.gameObject);
					}
				}
			}

			if(currPremiumBenefitsTransf!=null) {
				Transform[] children = currPremiumBenefitsTransf.GetComponentsInChildren<Transform>();
				foreach(Transform child in children) {
					if(child.tag == "vipperkitem") {
						Destroy(child.gameObject);
					}
				}
			}

		}

	}
}
