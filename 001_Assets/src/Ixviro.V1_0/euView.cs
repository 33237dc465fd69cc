using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

namespace Ixviro.V1_0
{
	//not chainable// eu like widget or componet, should aimed to be extensible unit, up to can handle input event and 'real' ui itslef
	//not including childerns
	//cannot chainCall
	//can call end call itself
	[ExecuteInEditMode]
	public class euView : euBase, IBuildProcessable
	{
	    // layout
		public euAnchor anchor;
		public euSize size;
		public bool forceAspectRatio = false;

		// touch related
		// mostly not for euBase

		// click
		public euSize clickExtraSize; //enlarge easy click size ??

		public euSFX sfxClickStarted;
		public euSFX sfxClicked;
		public euSFX sfxClickCanceled;	// new.. 20130927

		public event Dispatcher.Callback onClickStarted;
		public event Dispatcher.Callback onClicked;
		public event Dispatcher.Callback onClickCanceled;	// new.. 20130927
		public event Dispatcher.Callback onCanceledOrClicked;	// new.. 20131018
		
		[NonSerialized]
		public euBase parentView;

		[NonSerialized]
		public euButtonGroup buttonGroup = null;

		// click cooldown timeout in sec
		// you can override the property and provide per class basis configuration.
		// if you want to provide cooldown by each instance, then you can copy this value to other local variable constructor.
		public float clickCoolDownTimeInSec = 0.5f;
		
		// if isClickCoolingDown is true, you don't need to trigger OnClick event.
		// isClickCoolingDown becomes true during clickCoodDownTimeInSec seconds after one OnClick event trigger.
		private bool isClickCoolingDown = false;
		
		public float aspectRatio = 1.0f;	// (euSize.width/euSize.height) for forceAspectRatio
		
		private Vector3 originalLocalPosition;
		private Vector3 originalLocalScale;
		
		private float cooldownTotal = 0f;
		
		// NON_STICKY_DISTANCE in world unit
		// ex) 0.3f will be fine for most situation.
		private float NON_STICKY_DISTANCE = 1.0f;

		public Color debugColor = Color.cyan;

	    void IBuildProcessable.OnSetMode(bool isBuilding, bool isPlaying, bool isSaving)
	    {
	    }

	    protected void RaiseOnClickStarted()
		{
			if (sfxClickStarted.soundName != null)
			{
			}
			
			if (onClickStarted != null)
				onClickStarted(this);
		}
		
		protected void RaiseOnClicked()
		{
			if (sfxClicked.soundName != null)
			{
			}
			
			if (onClicked != null)
				onClicked(this);
		}
		
		protected void RaiseOnClickCanceled()
		{
			if (sfxClickCanceled.soundName != null)
			{
			}
				
			if (onClickCanceled != null)
				onClickCanceled(this);
		}
		
		protected void RaiseOnCanceledOrClicked()
		{
			if (onCanceledOrClicked != null)
				onCanceledOrClicked(this);
		}
		
		public void Click(Dispatcher sender = null)
		{			
			RaiseOnClickStarted();
			RaiseOnClicked();
			RaiseOnCanceledOrClicked();
		}
		
		public void AddChild(euView childView)
		{
			if (childView == null)
			{
				Debug.LogWarning("euView.AddChild: Cannot add null childView", this);
				return;
			}
			
			Transform t2 = childView.transform;
			t2.parent = transform;
			t2.localPosition = Vector3.zero;

			// reinitialize by resetting parentView.
			InitializeRecursively(parentView);
		}
	 
	    // virtual ///////////////////////////////
		protected virtual bool IsInClickRange(Vector3 localTouch, bool isStart)
		{
			if (this.isClickCoolingDown)
			{
				return false;
			}
			
			float w = clickExtraSize.width.GetNormalized(this);
			float h = clickExtraSize.height.GetNormalized(this);
			
			float ew = (1 + w);
			float eh = (1 + h);
			
			if (!isStart)
			{
				if (clickBehavior == euClickBehavior.ClickableInverted) // Inverted - inside then success
				{
					// when touch cancels, make it slightly smaller.
					ew *= 2.0f/3.0f;
					eh *= 2.0f/3.0f;
				}
				else	// Normal - outside then success
				{
					// when touch cancels, make it easier to keep the touch.
					ew *= 3.0f/2.0f;
					eh *= 3.0f/2.0f;
				}
			}
			
			bool isInClickableRange = false;
			
			if ((-ew <= localTouch.x && localTouch.x <= ew) &&
				(-eh <= localTouch.y && localTouch.y <= eh)) 
			{
				isInClickableRange = true;
			}
			
			// when clickBehavior setting is inverted, ui is clickable when you click outside of the object.
			// but sometimes small pixels can be seen even if you don't touch those pixels, so the psuedo output is this outside of object.
			if (clickBehavior == euClickBehavior.ClickableInverted)
			{
				return !isInClickableRange;
			}

			return isInClickableRange;
		}
		
		// distanceFraction = (0 < ret < 1), 1 is best
		public override float GetInputDistance(Vector3 localTouch) 
		{
			float w = clickExtraSize.width.GetPixel(parentView) / this.width;
			float h = clickExtraSize.height.GetPixel(parentView) / this.height;

			float fractionDistance_x = (1.0f - MathUtil.Abs(localTouch.x) / (1 + w));
			float fractionDistance_y = (1.0f - MathUtil.Abs(localTouch.y) / (1 + h));
			
			if (fractionDistance_x < 0)
			{
				fractionDistance_x = 0;
			}
			if (fractionDistance_y < 0)
			{
				fractionDistance_y = 0;
			}
			
			if (fractionDistance_x < 1 && fractionDistance_y > 1)
			{
				fractionDistance_y = 1.0f;
			}
			
			if (fractionDistance_y < 1 && fractionDistance_x > 1)
			{
				fractionDistance_x = 1.0f;
			}
			
			
			float ret = fractionDistance_x * fractionDistance_y;
			
			if (clickBehavior == euClickBehavior.ClickableInverted) // Inverted - inside then success
			{
				if (ret <= 0f)
				{
					ret = 0.1f; // avoid 0 - 0.1f is enough to distinguisih from normal distanceFraction
				}
			}

			return ret;
		}

		public override bool CanHandleTouch(Vector3 localTouch)
		{
			return IsInClickRange(localTouch, true);
		}

		public override bool HandleTouchStart(euTouchProcess process, Vector3 localTouch, bool isFirstToHandle)
		{
			if (IsInClickRange(localTouch, true))
			{
				// to distinguish between object should handle this touch anyway
				// and make sure process handles the touch generally.
				if (isFirstToHandle)
				{
					RaiseOnClickStarted();
					return true;
				}
			}
			return false;
		}

		public override bool HandleTouchMove(euTouchProcess process, Vector3 localTouch, bool isFirstToHandle)
		{
			if (!stickyButton)
			{
				Vector3 sub = process.currentPostion - process.startPosition;
				float sd = sub.sqrMagnitude;
				if (sd >= NON_STICKY_DISTANCE) return false;
			}
			
			if (IsInClickRange(localTouch, false))
			{
				if (!process.IsHandling(this))
				{
					if (isFirstToHandle)
					{
						RaiseOnClickStarted();
					}
				}
				
				return true;
			}
			else
			{
				if (process.IsHandling(this))
				{
					RaiseOnClickCanceled();
					RaiseOnCanceledOrClicked();
				}
				
				return false;
			}
		}
		
		public override bool HandleTouchEnd(euTouchProcess process, Vector3 localTouch, bool cancel, bool isFirstToHandle)
		{
			if (IsInClickRange(localTouch, false))
			{
				if (process.IsHandling(this))
				{
					if (isFirstToHandle)
					{
						if (buttonGroup != null)
						{
							buttonGroup.ButtonPressed();
						}
						else
						{
							StartCoolDown(clickCoolDownTimeInSec); // do not click again until click again till cooldown
						}

						RaiseOnClicked();
						RaiseOnCanceledOrClicked();
					}
				}
				
				return true;
			}
			else
			{
				if (process.IsHandling(this))
				{
					RaiseOnClickCanceled();
					RaiseOnCanceledOrClicked();
				}
				
				return false;
			}
		}
		
		// after {sec} seconds, isClickCoolingDown becomes false
		public void StartCoolDown(float sec)
		{
            cooldownTotal += sec;
            isClickCoolingDown = true;
            UpdateMgr.InstGuaranteed.StartSequence(null, CoolDownClick());
		}

	    private IEnumerator CoolDownClick()
        {
            while (cooldownTotal > 0)
            {
                var nextTime = cooldownTotal;
                cooldownTotal = 0.0f;

                yield return nextTime;

                if (!this || !gameObject)
                {
                    yield break;
                }
            }

            isClickCoolingDown = false;
        }

        void OnDisable()
		{
			isClickCoolingDown = false;
		}
			
		// virtual overridng functions
		public override void Initialize(bool forEditor)
		{
			base.Initialize(forEditor);
			originalLocalPosition = root.localPosition;
			originalLocalScale = root.localScale;
		}
		
		public override void Layout(bool forEditor)
		{
		    base.Layout(forEditor);
			
			root.localPosition = originalLocalPosition;
			root.localScale = originalLocalScale;
			
			width = size.width.GetPixel(parentView);
			height = size.height.GetPixel(parentView);
			
			float sizeX = size.width.GetNormalized(parentView);
			float sizeY = size.height.GetNormalized(parentView);
			
			// forceAspectRatio
			if (forceAspectRatio)
			{
				
				if (width >= aspectRatio * height)
				{
					// use width first
					float ratio = height * aspectRatio/width;
					width *= ratio; // change width to applied aspectRatio
					sizeX *= ratio; // change normalized value too
				}
				else
				{
					// use height first
					float ratio = width/(height * aspectRatio);
					height *= ratio; // change height to applied aspectRatio
					sizeY *= ratio; // change normalized value too
				}
				
			}
			
			Vector3 scale = new Vector3(sizeX, sizeY, 1);
			Vector3 pos = anchor.CalculatePosition(parentView, this, scale);

			//hack!// processing unit(mesh) distortion (rotation)
			Matrix4x4 offsetTrans = Matrix4x4.TRS(pos - root.localPosition, Quaternion.identity, Vector3.one);

		    var cameraT = canvas.cam.transform;
		    var localRootPos = pos;
		    var worldRootPos = root.parent.TransformPoint(localRootPos);
		    var cameraRootPos = cameraT.InverseTransformPoint(worldRootPos);

            distanceFromCamera = cameraRootPos.z;

			if (anim2d)
				anim2d.SetOffsetMatrix(offsetTrans, Matrix4x4.identity);
			
			
            if (float.IsNaN(scale.x) == false && float.IsNaN(scale.y) == false)
            {
                root.localScale = scale; 
            }


            if (float.IsNaN(pos.x) == false && float.IsNaN(pos.y) == false)
            {
                root.localPosition = pos; 
            }
		}


	} //euView

} // Ixviro
