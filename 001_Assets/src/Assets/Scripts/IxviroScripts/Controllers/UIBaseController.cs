/*
 * Shows and hides a UI panel by playing named Animator states and polling each frame until layer 0
 * reaches the idle or exit state. WaitShow and WaitHide first stop the opposite sequence if it is
 * still running and call its interrupt hook. Then, unless the panel is already in the target state
 * or a sequence of the same kind is running, they start DoShow or DoHide through UpdateMgr. The
 * returned handle lets callers wait. showCo and hideCo are the shared state read by IsGoingIdle
 * and IsGoingExit, and subclasses extend the OnDid* and OnInterrupt* hooks, calling base.
 */
using System;
using Raltero.Core;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Ixviro.V1_1
{
	/// <summary>
	/// A light weight UI controller for Unity 2D Animation.
	/// </summary>
	[CanUnloadPrefabInstance]
	public abstract class UIBaseController : BaseController
	{
		/// <summary>
		/// Is UI transitioning currently?
		/// </summary>
		[HideInInspector]
		public bool inTransitioning;

		/// <summary>
		/// Maybe this is a complex prefab with many elements
		/// But we may manipulate all of them through this one panel gameobject.
		/// </summary>
		public GameObject panel;

		/// <summary>
		/// A null or finished handle means no show is running; WaitHide sets it to null and
		/// WaitShow sets hideCo to null.
		/// </summary>
		protected CoroutineHandle showCo = null;
		protected CoroutineHandle hideCo = null;

		[Serializable]
		public sealed class UIShowConfig : ShowConfig
		{
			/// <summary>
			/// IsAlreadyIdle, IsAlreadyExit and WaitHide compare the Animator's layer 0 state with
			/// these names.
			/// </summary>
			public string showAnimName = "Show";
			public string idleAnimName = "Idle";
			public string hideAnimName = "Hide";
			public string exitAnimName = "Exit";

			/// <summary>
			/// Some panel is simple that doesn't need animation, 
			/// just show the panel
			/// </summary>
			public bool withAnimation = true;
			/// <summary>
			/// willDisableAfterHide deactivates the panel at the end of DoHide, and
			/// destroyAfterHide makes OnDidFinishHide unload this instance.
			/// </summary>
			public bool willDisableAfterHide = true;
			public bool destroyAfterHide = true;
		}

		public Animator animator;

		/// <summary>
		/// When the serialized field is empty, the Animator is fetched from panel on first use and
		/// cached, so panel must be set by then.
		/// </summary>
		protected virtual Animator PanelAnimator
		{
			get
			{
				return null == animator ? 
						animator = panel.GetComponent<Animator>() :
						animator;
			}
		}

		private GraphicRaycaster raycaster;
		protected GraphicRaycaster Raycaster
		{
			get { return null == raycaster ? (raycaster = GetComponent<GraphicRaycaster>()) : raycaster; }
		}

		private Canvas mainCanvas;
		protected Canvas MainCanvas
		{
			get { return null == mainCanvas ? (mainCanvas = GetComponent<Canvas>()) : mainCanvas; }
		}

		public virtual bool IsAlreadyIdle
		{
			get
			{
				// A missing panel or config, or an inactive panel, counts as not idle.
				return null != panel &&
					null != showCfg &&
					panel.activeInHierarchy && 
					PanelAnimator.GetCurrentAnimatorStateInfo(0).IsName(
								showCfg.idleAnimName);
			}
		}

		public virtual bool IsAlreadyExit
		{
			get
			{
				// This mirrors IsAlreadyIdle: a missing panel or config, or an inactive panel,
				// already counts as exited.
				return null == panel ||
					null == showCfg ||
					!panel.activeInHierarchy || 
					PanelAnimator.GetCurrentAnimatorStateInfo(0).IsName(
								showCfg.exitAnimName);
			}
		}

		public virtual bool IsGoingIdle
		{
			get
			{
				return (null == hideCo || hideCo.IsDone) &&
						(null != showCo && !showCo.IsDone);
			}
		}

		public virtual bool IsGoingExit
		{
			get
			{
				return (null == showCo || showCo.IsDone) &&
						(null != hideCo && !hideCo.IsDone);
			}
		}

		public UIShowConfig showCfg;

		public override CoroutineHandle WaitShow()
		{
			// After an interrupted hide the Animator may still report idle, so this flag forces a
			// full show run anyway.
			bool hasInterruptedHide = false;
			if (null != hideCo && !hideCo.IsDone)
			{
				OnInterruptHide();
				UpdateMgr.Inst.StopSequence(hideCo, true);
				hasInterruptedHide = true;
			}
			hideCo = null;

			// If the panel is idle and nothing was interrupted, no sequence starts and the
			// returned handle may be null or already finished.
			if (!IsAlreadyIdle || hasInterruptedHide)
			{
				if (null == showCo || showCo.IsDone)
				{
					showCo = UpdateMgr.Inst.StartSequence(gameObject, DoShow(), SequenceType.Normal, true, false);
				}
			}
			return showCo;
		}

		protected virtual IEnumerator DoShow()
		{
			yield return null;
			if (!panel.activeSelf)
			{
				panel.SetActive(true);
			}
			if (null != Raycaster)
			{
				Raycaster.enabled = true;
			}
			if (null != MainCanvas)
			{
				MainCanvas.enabled = true;
			}
			// Without animation the panel jumps straight to the idle state.
			if (showCfg.withAnimation)
			{
				PanelAnimator.Play(showCfg.showAnimName);
			}
			else
			{
				PanelAnimator.Play(showCfg.idleAnimName);
			}
			// A throwing hook is only logged, so the sequence still reaches the idle wait and
			// OnDidFinishShow.
			try
			{
				OnDidStartShow();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			// Without animation the idle state is replayed every frame until the Animator reports
			// it.
			while (!IsAlreadyIdle)
			{
				if (!showCfg.withAnimation)
				{
					PanelAnimator.Play(showCfg.idleAnimName);
				}
				yield return null;
			}
			OnDidFinishShow();
		}

		protected virtual void OnDidStartShow()
		{
			inTransitioning = true;
		}

		protected virtual void OnDidFinishShow()
		{
			inTransitioning = false;
		}

		/// <summary>
		/// WaitHide calls this when it stops a running show, so the half-shown panel stops taking
		/// raycasts.
		/// </summary>
		protected override void OnInterruptShow()
		{
			inTransitioning = false;
			if (null != Raycaster)
			{
				Raycaster.enabled = false;
			}
			if (null != MainCanvas)
			{
				MainCanvas.enabled = false;
			}
		}

		public override CoroutineHandle WaitHide()
		{
			bool hasInterruptedShow = false;
			if (null != showCo && !showCo.IsDone)
			{
				OnInterruptShow();
				UpdateMgr.Inst.StopSequence(showCo, true);
				hasInterruptedShow = true;
			}
			showCo = null;

			// With no panel, null is returned after any running show has been stopped.
			if (null == panel)
			{
				return null;
			}

			// A hide starts only if the active panel is not already in the exit state, or if a
			// show was just interrupted.
			if (panel.activeSelf &&
			    (!PanelAnimator.GetCurrentAnimatorStateInfo(0)
				.IsName(showCfg.exitAnimName) ||
			    hasInterruptedShow))
			{
				if (null == hideCo || hideCo.IsDone)
				{
					hideCo = UpdateMgr.Inst.StartSequence(gameObject, DoHide(), SequenceType.Normal, true, false);
				}
			}
			return hideCo;
		}

		protected virtual IEnumerator DoHide()
		{
			yield return null;
			if (showCfg.withAnimation)
			{
				PanelAnimator.Play(showCfg.hideAnimName);
			}
			else
			{
				PanelAnimator.Play(showCfg.exitAnimName);
			}
			OnDidStartHide();

			// The loop ends when the exit state starts, when WaitForStart returns null, or when
			// the panel is deactivated elsewhere.
			CoroutineHandle WaitExitStart = AnimationCoroutine.WaitForStart(PanelAnimator, showCfg.exitAnimName);
			while (null != WaitExitStart && !WaitExitStart.IsDone && panel.activeSelf)
			{
				if (!showCfg.withAnimation)
				{
					PanelAnimator.Play(showCfg.exitAnimName);
				}
				yield return null;
			}

			if (!panel.activeSelf)
			{
				TPL.Warn("The panel is already inactive before running OnDidFinishHide, something must be wrong!");
			}

			if (showCfg.willDisableAfterHide)
			{
				panel.SetActive(false);
			}
			if (null != Raycaster)
			{
				Raycaster.enabled = false;
			}
			if (null != MainCanvas)
			{
				MainCanvas.enabled = false;
			}
			// The finish hook can unload this instance, so it runs after all panel changes.
			OnDidFinishHide();
		}

		protected virtual void OnDidStartHide()
		{
			inTransitioning = true;
		}

		protected virtual void OnDidFinishHide()
		{
			inTransitioning = false;
			if (showCfg.destroyAfterHide)
			{
				this.UnloadInstance(-1);
			}
		}

		/// <summary>
		/// WaitShow calls this when it stops a running hide, so input is restored before the show
		/// runs again.
		/// </summary>
		protected override void OnInterruptHide()
		{
			inTransitioning = false;
			if (null != Raycaster)
			{
				Raycaster.enabled = true;
			}
			if (null != MainCanvas)
			{
				MainCanvas.enabled = true;
			}
		}

	}
}
