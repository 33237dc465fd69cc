/*
 * Turns UIBaseController into a queued modal dialog. A show is handed to
 * PopoutDialogMgr.StartDialog, which later runs the base show sequence. showStatus moves from
 * Default through WaitToStart, Started and Showing, and goes back to Default when the hide
 * finishes or the show is interrupted. The overridden hooks push and pop this transform on
 * UIEventModalStack, pause the hardware back button during transitions when configured, and block
 * and restore input.
 */
using System.Collections;
using Raltero.Api;
using UnityEngine.EventSystems;

namespace Ixviro.V1_1
{
	public class UIBaseModalDialogController : UIBaseController, IPopoutDialogController
	{
		public UIModalDialogShowConfig dialogShowCfg;
		public string hardbackContext;

		public DialogType defaultDialogType;
		/// <summary>
		/// Only Default lets a new show be queued; the show and hide hooks move it on.
		/// </summary>
		private ShowStatus showStatus = ShowStatus.Default;

		private enum ShowStatus
		{
			Default,
			WaitToStart,
			Started,
			Showing,
		}

		protected bool checkInputEnabled;

		[System.Serializable]
		public sealed class UIModalDialogShowConfig
		{
			public bool pauseHardwareBackBtnWhenShowing;
		}

		void IPopoutDialogController.HideDialog()
		{
			Hide();
		}

		bool IPopoutDialogController.IsShowing
		{
			get
			{
				// A destroyed Unity object compares false here, so a destroyed dialog reports not
				// showing.
				if (!this)
				{
					return false;
				}
				var curState = PanelAnimator.GetCurrentAnimatorStateInfo(0);

				// The dialog counts as showing while its panel is active and not in the exit
				// state, or while any transition runs.
				return (panel.activeSelf && !curState.IsName(showCfg.exitAnimName)) || inTransitioning;
			}
		}

		public virtual DialogType ModalDialogType
		{
			set { defaultDialogType = value; }
			get { return defaultDialogType; }
		}

		public void QueueShow()
		{
			WaitQueueShow();
		}

		public CoroutineHandle WaitQueueShow()
		{
			return UpdateMgr.Inst.StartSequence(DoWaitQueue(), SequenceType.Normal, true);
		}

		public override CoroutineHandle WaitShow()
		{
			// In Default this queues a new show; otherwise it only waits for Showing. showStatus
			// stays Showing during a hide, so a call then returns a wait that ends at once.
			return ShowStatus.Default == showStatus
				? UpdateMgr.Inst.StartSequence(DoWaitQueue(), SequenceType.Normal, true)
				: UpdateMgr.Inst.StartSequence(DoWaitShowFinish(), SequenceType.Normal, true);
		}

		private IEnumerator DoWaitShowFinish()
		{
			while (ShowStatus.Showing != showStatus)
			{
				yield return null;
			}
		}

		private IEnumerator DoWaitQueue()
		{
			// This waits until an earlier cycle of this dialog has fully hidden before queueing
			// another.
			while (ShowStatus.Default != showStatus)
			{
				yield return null;
			}
			showStatus = ShowStatus.WaitToStart;
			PopoutDialogMgr.Inst.StartDialog(DoBaseWaitShow(), SequenceType.Normal, true, ModalDialogType, this);
			while (ShowStatus.Showing != showStatus)
			{
				yield return null;
			}
		}

		private IEnumerator DoBaseWaitShow()
		{
			// This calls the base WaitShow directly, bypassing the queueing override, so the
			// queued entry runs the real show sequence.
			yield return base.WaitShow();
		}

		protected override void OnDidFinishShow()
		{
			base.OnDidFinishShow();
			// With the option set, the back button is paused at the start of the show and hide and
			// resumed when each one ends or is interrupted.
			if (dialogShowCfg.pauseHardwareBackBtnWhenShowing)
			{
				HardwareEventsUtils.ResumeBackBtn();
			}
			showStatus = ShowStatus.Showing;
		}

		protected override void OnInterruptShow()
		{
			base.OnInterruptShow();
			// This undoes everything OnDidStartShow did, so an interrupted dialog can be queued
			// again.
			UIEventModalStack.Inst.Pop(transform);
			if (dialogShowCfg.pauseHardwareBackBtnWhenShowing)
			{
				HardwareEventsUtils.ResumeBackBtn();
			}
			showStatus = ShowStatus.Default;
			RestoreInputForLegacyUI();
		}

		protected override void OnDidStartShow()
		{
			base.OnDidStartShow();
			UIEventModalStack.Inst.Push(transform);
			if (dialogShowCfg.pauseHardwareBackBtnWhenShowing)
			{
				HardwareEventsUtils.PauseBackBtn();
			}
			showStatus = ShowStatus.Started;
			BlockInputForLegacyUI();
		}

		protected override void OnDidFinishHide()
		{
			base.OnDidFinishHide();
			UIEventModalStack.Inst.Pop(transform);
			if (dialogShowCfg.pauseHardwareBackBtnWhenShowing)
			{
				HardwareEventsUtils.ResumeBackBtn();
			}
			showStatus = ShowStatus.Default;

			RestoreInputForLegacyUI();
		}

		protected override void OnDidStartHide()
		{
			base.OnDidStartHide();
			if (dialogShowCfg.pauseHardwareBackBtnWhenShowing)
			{
				HardwareEventsUtils.PauseBackBtn();
			}
		}

		protected override void OnInterruptHide()
		{
			base.OnInterruptHide();
			if (dialogShowCfg.pauseHardwareBackBtnWhenShowing)
			{
				HardwareEventsUtils.ResumeBackBtn();
			}
		}
		
		private void BlockInputForLegacyUI()
		{
			// disable the main input for inner logic and visual
			checkInputEnabled = TriPeaks.Inst.isCheckInput();
			TriPeaks.Inst.checkInputOff(null);

			// disable input events
			if (null != RalteroApplication.Instance)
			{
				// Restore sets RUNNING, not the earlier value.
				RalteroApplication.Instance.ApplicationState = RalteroApplicationState.MODAL;
			}
		}

		private void RestoreInputForLegacyUI()
		{
			if (checkInputEnabled)
			{
				// reenable the main input for inner logic and visual
				TriPeaks.Inst.checkInputOn(null);
			}

			// enable input events
			if (null != RalteroApplication.Instance)
			{
				RalteroApplication.Instance.ApplicationState = RalteroApplicationState.RUNNING;
			}
		}
	}
}
