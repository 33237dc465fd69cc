/*
 * Scrolls a grid of subviews in two dimensions, with optional paging, pinch zoom, inertia and
 * per-page focus events. Each subview is reparented under a generated scroller transform, which
 * holds the translation and sits inside a scaler transform that holds the zoom.
 * AfterChildInitialized turns subview sizes into snap positions (notches) that later drive
 * snapping, paging and visibility. Touch handlers keep up to two fingers: the first one drags
 * through Scroll, and a second one pinches through Zoom. While no finger is down, Update applies
 * inertia and snapping through SimulateScroll, then clamps and applies the position, hides distant
 * subviews and fires focus and page events.
 */
using UnityEngine;

namespace Ixviro.V1_0
{
    public class euScrollView : euView
    {
        /// <summary>
        /// Grid of pages. The first row's subview widths define the column notches, and each row's
        /// first subview height defines that row's notch.
        /// </summary>
        public euViewRow[] rows;

        /// <summary>
        /// Factor passed to Ease.Towards when speed is eased toward zero each Update while no
        /// finger is down.
        /// </summary>
        public float dumper = 0.98f;

        /// <summary>
        /// Snapping happens only while currentZoom is below 1.1; zoomed-in content moves freely.
        /// </summary>
        public bool snap = true;

        /// <summary>
        /// Only the x component is used, as the starting speed for GoLeftPage and GoRightPage
        /// (negated for right).
        /// </summary>
        public Vector3 speedForNextPreviousPageButton = new Vector3(4,4,0);

        public bool enableZoom = true;

        /// <summary>
        /// Zoom clamps currentZoom to this range, and the ratio maxZoom / minZoom also scales pinch
        /// sensitivity.
        /// </summary>
        public float minZoom = 1;
        public float maxZoom = 1.5f;
        
        /// <summary>
        /// When positive and below the column count, maxScroll.x stops at notches[maxColumn - 1],
        /// and page events treat column maxColumn - 1 as the last one.
        /// </summary>
        public int maxColumn = -1;
        
        /// <summary>
        /// Overscroll margin allowed past each end by _CullPosition; it grows with zoom above 1 and
        /// is ignored when stopAtEdges is set.
        /// </summary>
        public float excessPlayAroundEdges = 0.5f;
        
        public bool lockHorizontal;
        public bool lockVertical;
        /// <summary>
        /// The WhenNoZoom locks apply only while currentZoom is below 1.1, easing that axis back to
        /// 0 instead of snapping it there.
        /// </summary>
        public bool lockHorizontalWhenNoZoom;
        public bool lockVerticalWhenNoZoom;

        public bool stopAtEdges;
        
        /// <summary>
        /// Number of extra pages on each side of the main and next pages that stay rendered.
        /// </summary>
        public int renderNeighbor;

        /// <summary>
        /// scroller is a child of scaler, which is a child of root, so translation and zoom stay
        /// separate. Both are null until AfterChildInitialized runs outside the editor.
        /// </summary>
        private Transform scroller;
        private Transform scaler;
        
        /// <summary>
        /// Content-space velocity in units per second; positive x moves toward later columns.
        /// </summary>
        private Vector3 speed;
		
		/// <summary>
		/// Remaining Scroll calls that move only halfway to the new position; scrollEaseLost
		/// carries the other half into the next call.
		/// </summary>
		private int scrollEaseFrames;
        private Vector3 scrollEaseLost;
		
		/// <summary>
		/// Index 0 is horizontal and 1 is vertical. These are set by the page buttons and cleared
		/// by any drag, or by SimulateScroll once the target is reached.
		/// </summary>
		private bool[] previousPage = new bool[2];
		private bool[] nextPage = new bool[2];
		
        private float currentZoom = 1.0f;
        /// <summary>
        /// The larger of width and height, set in Layout. It normalizes pinch distance changes and
        /// sets the too-close-fingers threshold (10%).
        /// </summary>
        private float zoomBase = 100.0f;

        /// <summary>
        /// Content x positions at which each column is aligned; rowNotches holds the same for rows
        /// along y.
        /// </summary>
        private float[] notches;
        private float[] rowNotches;
        /// <summary>
        /// Content position that SimulateScroll eases toward when snapping. A component is kept
        /// when FindTarget returns -1 for it.
        /// </summary>
        private Vector3 snapTarget;
        /// <summary>
        /// Slot 0 is the finger that scrolls; a finger in slot 1 turns on zooming.
        /// </summary>
        private euTouchProcess[] touches = new euTouchProcess[2];

        /// <summary>
        /// Count of HandleTouchMove calls still to skip before translation resumes.
        /// </summary>
        private int pauseTouchTranslation;

        /// <summary>
        /// While above zero, pinch moves only record their distance, so a finger being added or
        /// removed does not cause a zoom jump.
        /// </summary>
        private int resetPreviousZoomDistance;
        private float previousZoomDistance;
        
        /// <summary>
        /// Last applied x and y, kept so that the WhenNoZoom locks can ease from them toward 0.
        /// </summary>
        private float lockX;
        private float lockY;
		
		/// <summary>
		/// -2 differs from -1 ("no next page"), so the first TriggerFocusEvents sees a resting page
		/// as newly reached and fires its focus events.
		/// </summary>
		private ScrollPagePosition previousRows = new ScrollPagePosition(-2, -2);
		private ScrollPagePosition previousViews = new ScrollPagePosition(-2, -2);
        
        /// <summary>
        /// True while DoFocusTowards runs; Update does nothing then, so inertia cannot fight the
        /// focus animation.
        /// </summary>
        private bool focusing;

        /// <summary>
        /// Raised by TriggerFocusEvents when the position arrives at or leaves the first or last
        /// page.
        /// </summary>
        public event Dispatcher.Callback onFirstPage;
        public event Dispatcher.Callback onLastPage;
        public event Dispatcher.Callback onLeaveFirstPage;
        public event Dispatcher.Callback onLeaveLastPage;
		
		/// <summary>
		/// Button state events, raised from TriggerFocusEvents and RefreshNavigationButtons.
		/// </summary>
		public event Dispatcher.Callback onEnableLeft;
		public event Dispatcher.Callback onDisableLeft;
		
		public event Dispatcher.Callback onEnableRight;
		public event Dispatcher.Callback onDisableRight;
		

        /// <summary>
        /// Assigned straight to scroller.localPosition, so it is in transform space, where x is the
        /// negated content x.
        /// </summary>
        public Vector3 scrollerStartPos = Vector3.zero;

        /// <summary>
        /// Largest content position per axis. For example, notches {0, 2, 4} with maxColumn 2 give
        /// x = notches[1] = 2. It is zero before the notches are built.
        /// </summary>
        private Vector3 maxScroll
        {
            get
            {
                if (notches == null || rowNotches == null)
                {
                    return Vector3.zero;
                }
                if (maxColumn <= 0 || maxColumn >= notches.Length)
                {
                    return new Vector3(notches[notches.Length - 1], rowNotches[rowNotches.Length - 1]);
                }
                return new Vector3(notches[maxColumn - 1], rowNotches[rowNotches.Length - 1]);
            }
        }

        #region public interface
        public Transform GetScroller()
        {
            return scroller;
        }

        public float GetZoom()
        {
            return currentZoom;
        }
		
        /// <summary>
        /// Converts a content position into scroller.localPosition by negating x, after applying
        /// the axis locks.
        /// </summary>
        void SetPosition(Vector3 pos)
        {
            if (lockHorizontal)
            {
                pos.x = 0;
            }
            if (lockVertical)
            {
                pos.y = 0;
            }
            if (lockHorizontalWhenNoZoom && currentZoom < 1.1f)
            {
                // Eases the locked coordinate toward 0 from its last value, so the content glides
                // back instead of jumping.
                lockX = Ease.Towards(lockX, 0, 0.98f);
                pos.x = lockX;
            }
            else
            {
                // Records the free coordinate, so a later lock starts easing from where the
                // content actually is.
                lockX = pos.x;
            }

            if (lockVerticalWhenNoZoom && currentZoom < 1.1f)
            {
                lockY = Ease.Towards(lockY, 0, 0.98f);
                pos.y = lockY;
            }
            else
            {
                lockY = pos.y;
            }

            if (scroller)
            {
                scroller.localPosition = new Vector3(-pos.x, pos.y, 0);
            }
        }

        /// <summary>
        /// Counts come from rows; the column count uses only the first row.
        /// </summary>
        public virtual int GetRowCount()
        {
            return rows.Length;
        }

        public virtual int GetColumnCount()
        {
            if (rows.Length < 1)
            {
                return 0;
            }
            return rows[0].subViews.Length;
        }
		
        /// <summary>
        /// An out-of-range index is logged and yields 0, the first notch position.
        /// </summary>
        public virtual float GetNotch(int index)
        {
            if (0 <= index && index < notches.Length)
            {
                return notches[index];
            }
            
            Debug.LogError("Notch array out of bound: " + index);
            return 0;
        }

        public virtual float GetRowNotch(int index)
        {
            if (0 <= index && index < rowNotches.Length)
            {
                return rowNotches[index];
            }
            
            Debug.LogError("RowNotch array out of bound");
            return 0;
        }
		
		/// <summary>
		/// Also zeroes speed, so no inertia carries over while translation is paused.
		/// </summary>
		private void PauseTouchTranslation(int pause = 1)
		{
			pauseTouchTranslation = pause;
			speed = Vector3.zero;
		}
		
		private void ResetPreviousZoomDistance(int pause = 5)
		{
			resetPreviousZoomDistance = pause;
		}

        /// <summary>
        /// Resetting both to -2 makes the next TriggerFocusEvents re-fire the focus and button
        /// events for the page it rests on.
        /// </summary>
        public void SetLeftRightButtons(Dispatcher sender)
        {
			// sometimes values' updating in ScrollArrow goes wrong. So we are forcing to update values.
            previousRows    = new ScrollPagePosition(-2, -2);
            previousViews   = new ScrollPagePosition(-2, -2);
        }

        /// <summary>
        /// Sets zoomBase to the larger dimension, so pinch sensitivity follows the view's longest
        /// side.
        /// </summary>
        public override void Layout(bool forEditor)
        {
            base.Layout(forEditor);
            if (width > height)
            {
                zoomBase = width;
            }
            else
            {
                zoomBase = height;
            }
        }
		
        /// <summary>
        /// Creates scaler and scroller once (guarded by scaler == null), moves every subview root
        /// under scroller, then builds notches and rowNotches from the subview sizes.
        /// </summary>
        public override void AfterChildInitialized(bool forEditor)
        {
            base.AfterChildInitialized(forEditor);
			
			// while editing UI, some codes are unnecessary
            if (!forEditor)
			{
				// since scaler and scroller are not a part of the hierarchy of design by editor, they should be created here
                if (scaler == null)
                {
                    GameObject scalerObj = new GameObject();
                    scalerObj.name  = "scaler";
                    scaler          = scalerObj.transform;
                    scaler.parent           = root;
                    scaler.localPosition    = Vector3.zero;
                    scaler.localRotation    = Quaternion.identity;
                    scaler.localScale       = Vector3.one;

                    GameObject scrollerObj = new GameObject();
                    scrollerObj.name    = "scroller";
                    scroller            = scrollerObj.transform;
                    scroller.parent             = scaler;
                    scroller.localPosition      = Vector3.zero;
                    scroller.localRotation      = Quaternion.identity;
                    scroller.localScale         = Vector3.one;
                    
                    foreach (euViewRow row in rows)
                    {
                        foreach (SubView subView in row.subViews)
                        {
                            subView.view.root.parent = scroller;
                        }
                    }
                }
            }

            if (rows == null || rows.Length < 1)
            {
                return;
            }

            // fill notches
            notches = new float[rows[0].subViews.Length];
            float x = 0.0f;
            int colCount = 0;
            foreach (SubView subView in rows[0].subViews)
            {
                if (subView.view)
                {
                    float width = subView.view.size.width.GetNormalized(subView.view.parentView);
                    
                    notches[colCount] = x;
                    x += width * 2.0f;
                }
                colCount++;
            }
            // For three columns of normalized width 0.5, the loop gives notches 0, 1, 2 and x = 3.
            // Subtracting 2 and then adding 1 − 0.5 moves the last notch to 1.5.
            x = x - 2.0f;

            
            if (notches.Length > 1)
            {
                float firstWidth = rows[0].subViews[0].view.size.width.GetNormalized(this);
                x += 1.0f - firstWidth;
                notches[notches.Length - 1] = x;
            }
            
            // Row heights come from each row's first subview. The last notch becomes y − 2, with
            // no width-style correction.
            rowNotches = new float[rows.Length];
            float y = 0.0f;
            colCount = 0;
            foreach (euViewRow row in rows)
            {
                euView subView = row.subViews[0].view;

                float height = subView.size.height.GetNormalized(subView.parentView);

                rowNotches[colCount] = y;
                y += height * 2.0f;
                colCount++;
            }
            y = y - 2.0f;

            if (rowNotches.Length > 1)
            {
                rowNotches[rowNotches.Length - 1] = y;
            }
            
            // Stays null in editor mode, because scroller is created only outside the editor.
            if (scroller)
            {
                scroller.localPosition = scrollerStartPos;
            }
        }

        /// <summary>
        /// With speed zeroed, FindTarget picks the notch nearest 0, so snapping settles on the
        /// first page.
        /// </summary>
        public void ResetScroll(Dispatcher sender)
        {
            if (this.scroller != null)
            {
                this.scroller.localPosition = Vector3.zero;
            }

            speed = Vector3.zero;
            SetNextSnapTarget(Vector3.zero);
        }

        public void ResetScrollToPage()
        {
            ResetScrollToPage(0, 0);
        }

        public void ResetScrollToPage(int row)
        {
            ResetScrollToPage(row, 0);
        }

        public void ResetScrollToPage(int row, int col)
        {
            ResetScrollToPage(row, col, false);
        }

        /// <summary>
        /// rowPosition holds the column's x notch and colPosition the row's y notch. With snap set,
        /// the scroller jumps there. Otherwise it starts at the origin, and Update eases it to the
        /// stored snap target while snapping is active.
        /// </summary>
        public void ResetScrollToPage(int row, int col, bool snap)
        {
            if (col < 0 || col >= GetColumnCount() || row < 0 || row >= GetRowCount())
            {
                Debug.LogError(string.Format("ResetScrollToPage: invalid row: {0} col: {1}", row, col), this);
                return;
            }
            
            float rowPosition = GetNotch(col);
            float colPosition = GetRowNotch(row);
            
            if (scroller != null)
            {
                if (snap)
                {                    
                    scroller.localPosition = new Vector3(-rowPosition, colPosition, 0);
                }
                else
                {
                    scroller.localPosition = Vector3.zero;
                }
            }
            
            speed = Vector3.zero;
            SetNextSnapTarget(new Vector3(rowPosition, colPosition, 0));
        }

        public void SnapScrollToStartPosition()
        {
            scroller.localPosition = scrollerStartPos;
        }

        #endregion

        #region scrolling
		/// <summary>
		/// The margin is the larger of excessPlayAroundEdges and that value times currentZoom. For
		/// example, 0.5 at zoom 1.5 gives 0.75, so the range is [−0.75, maxScroll + 0.75].
		/// stopAtEdges narrows it to [0, maxScroll].
		/// </summary>
		private float _CullPosition(float pos, float maxScroll)
		{
			float useExcessPlayAroundEdges = MathUtil.Max(excessPlayAroundEdges, currentZoom * excessPlayAroundEdges);
			if (stopAtEdges)
			{
				useExcessPlayAroundEdges = 0;
			}
			
			if (pos < -useExcessPlayAroundEdges)
			{
				pos = -useExcessPlayAroundEdges;
			}

			if (pos > maxScroll + useExcessPlayAroundEdges)
			{
				pos = maxScroll + useExcessPlayAroundEdges;
			}
			
			return pos;
		}

        private Vector3 CullPosition(Vector3 pos)
        {
            return new Vector3(_CullPosition(pos.x, maxScroll.x), _CullPosition(pos.y, maxScroll.y), 0);
        }

        /// <summary>
        /// Zooms and centers at once: the target's point in scroller space is negated into
        /// localPosition, which places the target at the scaler origin.
        /// </summary>
        public void FocusOn(Transform target, float zoom)
        {
            Debug.Log("FocusOn");
            
            this.currentZoom = zoom;
            this.scaler.localScale = new Vector3(zoom, zoom, zoom);
            
            Vector3 p = scroller.InverseTransformPoint(target.position);
            scroller.localPosition = new Vector3(-p.x, -p.y, 0);
        }

        /// <summary>
        /// Runs DoFocusTowards as a sequence through UpdateMgr and returns its handle.
        /// </summary>
        public CoroutineHandle FocusTowards(Transform target, float zoom, float duration)
        {
            return UpdateMgr.Inst.StartSequence(null, DoFocusTowards(target, zoom, duration), SequenceType.Normal);
        }

        /// <summary>
        /// A second call while one is running ends immediately. The loop runs until duration has
        /// passed on RealTime and the scroller is within 0.1 of the target. The finally block
        /// clears focusing when the iterator completes or is disposed.
        /// </summary>
        System.Collections.IEnumerator DoFocusTowards(Transform target, float zoom, float duration)
        {
            if (focusing)
            {
                yield break;
            }
            focusing = true;
            try
            {
            
            float t = 0;
            currentZoom = zoom;

            Vector3 targetZoom = new Vector3(currentZoom, currentZoom, currentZoom);
            
            float dist = 0;
            while (t < duration || dist > 0.1f)
            {
                t += RealTime.DeltaTime;
                
                scaler.localScale = Ease.Towards(scaler.localScale, targetZoom, 0.9999f);
                
                // Recomputed every frame, because both the scroller position and the scale change
                // while easing.
                Vector3 targetPos = scroller.InverseTransformPoint(target.position);
                targetPos = new Vector3(-targetPos.x, -targetPos.y, 0);

                dist = Vector3.Distance(targetPos, scroller.localPosition);

                if (dist > 0.1f)
                {
                    scroller.localPosition = Ease.Towards(scroller.localPosition, targetPos, 0.9999f);
                }

                yield return null;
            }
            
            }
            finally
            {
                focusing = false;
            }
        }
		
		/// <summary>
		/// Starts a tween only when none is running on the scroller. Below scale 2, vertical travel
		/// is clamped to ±0.5 and scaled by (scale − 1), so at scale 1 it is 0, and at 1.5 a y of
		/// 0.4 becomes 0.2.
		/// </summary>
		public void EaseTowards(Transform target, float duration)
		{
            if ( iTween.Count(scroller.gameObject) == 0 ) {
                Vector3 targetPos = scroller.InverseTransformPoint(target.position);
                if (scaler.localScale.y < 2.0f)
                {
                    targetPos.y = Mathf.Min(targetPos.y, 0.5f);
                    targetPos.y = Mathf.Max(targetPos.y, -0.5f);
                    targetPos.y = targetPos.y * Mathf.Max(0, scaler.localScale.y - 1.0f);
                }

                float dist = Vector3.Distance(targetPos, scroller.localPosition);
                if (dist < 0.1f)
                {
                    Debug.Log("Already close enough");
                    return;
                }

                iTween.MoveTo(scroller.gameObject, iTween.Hash("x", -targetPos.x, "y", -targetPos.y, "time", duration, "isLocal", true, "easeType", iTween.EaseType.easeInOutQuad));
            }
		}

        /// <summary>
        /// Example: zoomBase 800 with maxZoom 1.5 and minZoom 1, and fingers moving 80 further
        /// apart, adds 80 / 800 × 1.5 = 0.15 before clamping. The scaler then eases toward the new
        /// zoom instead of jumping to it.
        /// </summary>
        private void Zoom(float diff)
        {
            currentZoom += diff / zoomBase * maxZoom / minZoom;
			
            currentZoom = MathUtil.Clamp(currentZoom, minZoom, maxZoom);
            scaler.localScale = Ease.Towards(scaler.localScale, new Vector3(currentZoom, currentZoom, currentZoom), 0.999f);
        }
		
        /// <summary>
        /// Applies one drag step. The finger delta is divided by zoom so the content tracks the
        /// finger, and it is damped to 40% past the edge allowance. Page-button movement is
        /// cancelled, and the speed and snap target are updated for inertia after release.
        /// </summary>
        private void Scroll(Vector3 diff)
        {
            if ( currentZoom > 0f ) {
                diff /= currentZoom;
            }
            
            float scaleAllowance = GetScaleAllowance();
            Vector3 edgeAllowance = GetEdgeAllowance(scaleAllowance, false);
            Vector3 edgeEndAllouwance = GetEdgeAllowance(scaleAllowance, true);

            Vector3 pos = GetPos();

            if (pos.x < -edgeAllowance.x || pos.x > maxScroll.x + edgeEndAllouwance.x)
            {
                diff.x = diff.x * 0.4f;
            }

            if (pos.y < -edgeAllowance.y || pos.y > maxScroll.y + edgeEndAllouwance.y)
            {
                diff.y = diff.y * 0.4f;
            }
			
			nextPage[0] = false;
			nextPage[1] = false;
			previousPage[0] = false;
			previousPage[1] = false;
					
			// Includes the carried-over remainder from the previous eased step, so the eased
			// frames still add up to the full drag.
			Vector3 cullPos = CullPosition(pos + diff + scrollEaseLost);

			if (scrollEaseFrames > 0)
			{
				scrollEaseFrames--;
                
				// Moves halfway and keeps the rest. For example, from 0 toward 1, the content
				// moves to 0.5 and 0.5 is carried into the next call.
				Vector3 tempPos = MathUtil.Lerp(pos, cullPos, 0.5f);
                scrollEaseLost = cullPos - tempPos;
				
				pos = tempPos;
			}
			else
			{
                scrollEaseLost = Vector3.zero;
                
				pos = cullPos;
			}

            SetPosition(pos);

            if (Time.deltaTime > 0)
            {
                // Averages the previous speed with this frame's velocity, which smooths out single
                // jerky frames.
                speed = (speed + diff / Time.deltaTime) * 0.5f;
            }
            SetNextSnapTarget(pos);
        }
		
        /// <summary>
        /// A component that FindTarget returns as -1 (no notch in that direction) keeps its
        /// previous target.
        /// </summary>
        private void SetNextSnapTarget(Vector3 pos)
        {
            Vector3 snapTarget = FindTarget(pos, this.speed);

            if (snapTarget.x >= 0)
            {
                this.snapTarget.x = snapTarget.x;
            }

            if (snapTarget.y >= 0)
            {
                this.snapTarget.y = snapTarget.y;
            }
        }
		
        /// <summary>
        /// Returns content space, the inverse of SetPosition: x is negated and y is unchanged.
        /// </summary>
        private Vector3 GetPos()
        {
            if (scroller != null)
            {
                return new Vector3(-scroller.localPosition.x, scroller.localPosition.y, 0);
            }
            Debug.Log("scroller is null");
            return Vector3.zero;
        }

        /// <summary>
        /// Advances to the next column. From pos 0 with notches 0, 2, 4, FindTarget looks from 1
        /// with positive speed, skips 0 and picks 2. Setting nextPage[0] makes SimulateScroll keep
        /// that target and stop on it.
        /// </summary>
        public void GoLeftPage(Dispatcher sender)
        {
            Vector3 pos = GetPos();
            
            // Already at the last column, so there is nothing to advance to.
            if (pos.x > maxScroll.x - 0.1f)
            {
                return;
            }
			
			speed.x = speedForNextPreviousPageButton.x;


            Vector3 target = FindTarget(new Vector3(pos.x + 1, pos.y, 0), this.speed);
            if (target.x >= 0)
            {
                snapTarget.x = target.x;
				nextPage[0] = true;
				previousPage[0] = false;
            }
            else
            {
                // No notch lies ahead, so the button speed is dropped.
                speed.x = 0;
			}
        }

        /// <summary>
        /// Mirror of GoLeftPage. From pos 2 with notches 0, 2, 4, the search from 1 with negative
        /// speed skips 2 and 4 and picks 0.
        /// </summary>
        public void GoRightPage(Dispatcher sender)
        {
            Vector3 pos = GetPos();
            
            if (pos.x < 0.1f)
			{
                return;
			}
				
			speed.x = -speedForNextPreviousPageButton.x;
			
            Vector3 target = FindTarget(new Vector3(pos.x - 1, pos.y, 0), this.speed);

            if (target.x >= 0)
            {
                snapTarget.x = target.x;
				nextPage[0] = false;
				previousPage[0] = true;
            }
            else
            {
                speed.x = 0;
			}
        }

        /// <summary>
        /// Fires button events from the column nearest the current x. Right is enabled only when
        /// there is more than one column and the last one is not showing. maxColumn is not taken
        /// into account here.
        /// </summary>
        public void RefreshNavigationButtons(Dispatcher sender)
        {
            Vector3 pos = GetPos();

            ScrollPagePosition views = FindCurrentViews(notches, pos.x);

            int maxCol = rows[0].subViews.Length - 1;

            Debug.Log("current page number is " + views.mainPage + " " + maxCol);
            
            if (views.mainPage == 0)
            {
				if (onDisableLeft != null)
				{
					onDisableLeft(this);
				}
            }
            else
            {
				if (onEnableLeft != null)
				{
					onEnableLeft(this);
				}
            }

            if (maxCol > 0 && views.mainPage != maxCol)
            {
				if (onEnableRight != null)
				{
					onEnableRight(this);
				}
            }
            else
            {
				if (onDisableRight != null)
				{
					onDisableRight(this);
				}
            }
        }
		
        /// <summary>
        /// With speed above 0.1, only notches beyond pos + 0.01 count; below −0.01, only notches
        /// under pos − 0.01. Otherwise the nearest notch wins. Returns -1 when no notch qualifies.
        /// Example: pos 1.2, speed 2, notches 0, 2, 4 gives 2.
        /// </summary>
        float _FindTarget(float pos, float speed, float[] notches)
        {
            float minDist = float.MaxValue;
            float target = -1;
            for (int i = 0; i < notches.Length; i++)
            {
                if ((speed > 0.1f && notches[i] <= pos + 0.01f) || (speed < -0.01f && notches[i] >= pos - 0.01f))
				{
					continue;
				}
                    
				float dist = Mathf.Abs(pos - notches[i]);
				
				if (dist < minDist)
				{
					target = notches[i];
					minDist = dist;
				}
            }
            return target;
        }
		
        /// <summary>
        /// Returns zero when there are no rows, because the notch arrays are not built then.
        /// </summary>
        private Vector3 FindTarget(Vector3 pos, Vector3 speed)
        {
            if (rows.Length < 1)
            {
                return Vector3.zero;
            }

            return new Vector3(_FindTarget(pos.x, speed.x, notches), _FindTarget(pos.y, speed.y, rowNotches));
        }

        /// <summary>
        /// Half of the zoom above 1: zoom 1.5 gives 0.25, and zoom 1 or less gives 0.
        /// </summary>
        private float GetScaleAllowance()
        {
            float scaleAllowance = MathUtil.Max(0, currentZoom - 1.0f) * 0.5f;

            return scaleAllowance;
        }
		
        /// <summary>
        /// Uses the first subview for the start edge and the last subview of the last row for the
        /// end edge. The allowance is scaleAllowance − (1 − width) × (zoom − 1), floored at 0. At
        /// zoom 1.5, width 1 gives 0.25 and width 0.5 gives 0.
        /// </summary>
        private Vector3 GetEdgeAllowance(float scaleAllowance, bool isEnd)
        {
            if (rows.Length < 1)
            {
                return Vector3.zero;
            }
            euView subView = rows[0].subViews[0].view;

            if ( isEnd )
            {
                int end = rows.Length - 1;
                int colEnd = rows[end].subViews.Length - 1;
                
                subView = rows[end].subViews[colEnd].view;
            }

			float viewWidth = 1.0f - subView.size.width.GetNormalized(this);
			float viewHeight = 1.0f - subView.size.height.GetNormalized(this);
            
			viewWidth = scaleAllowance - viewWidth * (currentZoom - 1);
			viewHeight = scaleAllowance - viewHeight * (currentZoom - 1);

			if (viewWidth < 0)
			{
				viewWidth = 0;
			}
			if (viewHeight < 0)
			{
				viewHeight = 0;
			}

            return new Vector3(viewWidth, viewHeight, 0);
        }
		
		/// <summary>
		/// Advances one axis by one frame and returns (position, speed). Past an edge, it eases
		/// back and cancels outward speed. Otherwise, when snapping applies, it eases toward the
		/// snap target and stops page-button moves on arrival.
		/// </summary>
		Vector2 SimulateScroll(float pos, float speed, float maxScroll, float scaleAllowance, float startEdgeValue, float endEdgeValue, bool isGoingPreviousPage, bool isGoingNextPage, bool isVertical)
		{
			float desiredDist = 0.05f;

			if (pos < -startEdgeValue)
			{
				float dist = Mathf.Abs(-startEdgeValue - pos);
				if (dist < desiredDist)
				{
					// Slows the content as it nears the edge. For example, 0.02 from the edge
					// scales speed by 0.02 / 0.05 × 0.5 = 0.2.
					speed *= dist / desiredDist * 0.5f;
				}
				pos = Ease.Towards(pos, -startEdgeValue, 0.99f);
				if (speed < 0)
				{
					speed = 0;
				}
			}
			else if (pos > maxScroll + endEdgeValue)
			{
				float dist = Mathf.Abs(maxScroll + endEdgeValue - pos);
				if (dist < desiredDist)
				{
					speed *= dist / desiredDist * 0.5f;
				}
				pos = Ease.Towards(pos, maxScroll + endEdgeValue, 0.99f);
				if (speed > 0)
				{
					speed = 0;
				}
			}
			else if (snap && currentZoom < 1.1f)
			{
				float target = 0;
				if (isVertical)
				{
					target = snapTarget.y;
				}
				else
				{
					target = snapTarget.x;
				}
				
				if (!isGoingPreviousPage && !isGoingNextPage)
				{		
					// A fast fling without page buttons picks a new notch in the direction of
					// motion, so strong swipes move on to the next page.
					if (Mathf.Abs(speed) > 3)
					{
						// snap to the nearst target
						if (isVertical)
						{
							target = _FindTarget(pos, speed, rowNotches);
							if (target >= 0)
							{
								snapTarget.y = target;
							}
						}
						else
						{
							target = _FindTarget(pos, speed, notches);
							if (target >= 0)
							{
								snapTarget.x = target;
							}
						}
					}
				}

				float dist = Mathf.Abs(target - pos);
				if (dist < desiredDist)
				{
					// Near the target, speed shrinks in proportion to the remaining distance, so
					// the content settles instead of overshooting.
					speed *= dist / desiredDist;
				}
				
				if (isGoingNextPage && pos > target - 0.01f)
				{
					speed = 0;
					
					if (isVertical)
					{
						nextPage[1] = false;
					}
					else
					{
						nextPage[0] = false;
					}
				}
				
				if (isGoingPreviousPage && pos < target + 0.01f)
				{
					speed = 0;
					
					if (isVertical)
					{
						previousPage[1] = false;
					}
					else
					{
						previousPage[0] = false;
					}
				}
				
				// Snapping pulls only when outside the scaleAllowance band or when moving faster
				// than 1.5. Below zoom 1.1 that band is at most 0.05.
				if (pos < target - scaleAllowance || target + scaleAllowance < pos || Mathf.Abs(speed) > 1.5f)
				{
					pos = Ease.Towards(pos, target, 0.8f);
				}
			}
			
			return new Vector2(pos, speed);
		}
		
        /// <summary>
        /// Runs every frame. It exits early with no rows or columns, when rendering is off, or
        /// during DoFocusTowards. Inertia and snapping apply only while no finger is down, but
        /// clamping, visibility and events run every frame.
        /// </summary>
        void Update()
        {
            if (rows.Length < 1 || rows[0].subViews.Length < 1)
            {
                return;
            }
            
            if (!isRenderingEnabled)
            {
                return;
            }
			
			if (focusing)
			{
				return;
			}

            Vector3 pos = GetPos();
            
            if (!IsManipulating())
            {
				speed = Ease.Towards(speed, Vector3.zero, this.dumper);
				// Integrates the eased speed before SimulateScroll corrects edges and snapping.
				pos += speed * Time.deltaTime;
                
                float scaleAllowance = GetScaleAllowance();
				Vector3 edgeAllowance = GetEdgeAllowance(scaleAllowance, false);
				Vector3 edgeEndAllowance = GetEdgeAllowance(scaleAllowance, true);
                
				Vector2 x = SimulateScroll(pos.x, speed.x, maxScroll.x, scaleAllowance, edgeAllowance.x, edgeEndAllowance.x, previousPage[0], nextPage[0], false);
				Vector2 y = SimulateScroll(pos.y, speed.y, maxScroll.y, scaleAllowance, edgeAllowance.y, edgeEndAllowance.y, previousPage[1], nextPage[1], true);
				
				pos = new Vector3(x.x, y.x, 0);
				speed = new Vector3(x.y, y.y, 0);
            }
            
            // Clamps during drags too, so the overscroll margin is never exceeded.
            pos = CullPosition(pos);
            
            SetPosition(pos);
            
		
			ScrollPagePosition rowViews = FindCurrentViews(rowNotches, pos.y);
            ScrollPagePosition colViews = FindCurrentViews(notches, pos.x);
			HideSubViews(rowViews, colViews);
            TriggerFocusEvents(rowViews, colViews);
        }
		
		/// <summary>
		/// A position within 0.02 of a notch makes that notch the main page, with no next page
		/// (-1). Between notches, the higher one is main and the lower one is next; beyond the last
		/// notch, the last one is main. With notches 0, 2, 4: pos 1 gives (1, 0), pos −0.3 gives
		/// (0, -1), and pos 5 gives (2, -1).
		/// </summary>
		ScrollPagePosition FindCurrentViews(float[] points, float pos)
		{
			int mainPage = -1;
			int nextPage = -1;
			
			float lastPoint = float.MinValue;
			for (int i=0; i<points.Length; i++)
			{
				float point = points[i];
				
				if (point - 0.02f <= pos && pos <= point + 0.02f)
				{
					mainPage = i;
					nextPage = -1;
					break;
				}
				else if (lastPoint < pos && pos < point)
				{
					// same as on mainPage
					mainPage = i;
					
					if ( i > 0 )
					{
						nextPage = i - 1;
					}
					else
					{
						nextPage = -1;
					}
					break;
				}
				
				lastPoint = point;
			}
			
			if (mainPage == -1)
			{
				mainPage = points.Length - 1;
				nextPage = -1;
			}
			
			return new ScrollPagePosition(mainPage, nextPage);
		}
		
        /// <summary>
        /// True for the main page, the next page, and any index within renderNeighbor of either.
        /// </summary>
        private bool NeedToRender(ScrollPagePosition current, int i, int max)
        {
			if ( i == current.mainPage || i == current.nextPage )
			{
				return true;
			}

			for ( int a = 1; a <= renderNeighbor; a++ )
			{
				if ( current.mainPage - a == i || current.mainPage + a == i )
				{
					return true;
				}
				
				if ( current.nextPage != -1 )
				{
					if ( current.nextPage - a == i || current.nextPage + a == i )
					{
						return true;
					}
				}
			}

			return false;
		}

        /// <summary>
        /// A page whose nextPage changes from -1 to a value is being left: the old page is
        /// unfocused and the first/last "leave" events fire. An axis returning to -1 counts as
        /// arriving only once the other axis is also resting. Arrival fires onFocus, and on row 0
        /// it also fires first/last page events. For example, dragging from column 0 to x 0.5
        /// unfocuses subview (0, 0) and raises onLeaveFirstPage.
        /// </summary>
        private void TriggerFocusEvents(ScrollPagePosition currentRows, ScrollPagePosition currentViews)
        {
            bool leaveOldRow = false;
            bool gotonewRow  = false;
            if (currentRows.nextPage == -1 && previousRows.nextPage != -1)
            {
                leaveOldRow = true;
            }

            if (currentRows.nextPage != -1 && previousRows.nextPage == -1)
            {
                gotonewRow = true;
            }

            bool leaveOldView = false;
            bool gotonewView  = false;
            if (currentViews.nextPage == -1 && previousViews.nextPage != -1)
            {
                leaveOldView = true;
            }

            if (currentViews.nextPage != -1 && previousViews.nextPage == -1)
            {
                gotonewView = true;
            }

            if (gotonewRow || gotonewView)
            {
                if (previousRows.mainPage >= 0 && previousRows.mainPage < rows.Length
                    && previousViews.mainPage >= 0 && previousViews.mainPage < rows[previousRows.mainPage].subViews.Length
                    && rows[previousRows.mainPage].subViews[previousViews.mainPage].onUnfocus != null)
                {
                    rows[previousRows.mainPage].subViews[previousViews.mainPage].onUnfocus();
                }
            }
            
            if (gotonewRow || gotonewView)
            {
                if (previousRows.mainPage >= 0 && previousRows.mainPage < rows.Length
                    && previousViews.mainPage >= 0 && previousViews.mainPage < rows[previousRows.mainPage].subViews.Length)
				{
                    int maxCol = rows[0].subViews.Length - 1;
                    if (maxColumn > 0)
					{
						maxCol = maxColumn - 1;
					}
					
					if (previousRows.mainPage == 0 && previousViews.mainPage == 0)
					{
						if (onLeaveFirstPage != null)
						{
							onLeaveFirstPage(this);
						}
						
                        if (maxCol != 0 && onEnableLeft != null)
                        {
                            onEnableLeft(this);
                        }
					}
					
                    if (previousViews.mainPage == maxCol)
					{
						if (onLeaveLastPage != null)
						{
							onLeaveLastPage(this);
						}
                        
                        if (maxCol != 0 && onEnableRight != null)
                        {
                            onEnableRight(this);
                        }
					}
				}
            }

            if ((leaveOldRow && leaveOldView) || (leaveOldRow && currentViews.nextPage == -1) || (leaveOldView && currentRows.nextPage == -1))
            {
                if (currentRows.mainPage >= 0 && currentRows.mainPage < rows.Length
                    && currentViews.mainPage >= 0 && currentViews.mainPage < rows[currentRows.mainPage].subViews.Length
                    && rows[currentRows.mainPage].subViews[currentViews.mainPage].onFocus != null)
                {
                    rows[currentRows.mainPage].subViews[currentViews.mainPage].onFocus();
                }
            }

            if ((leaveOldRow && leaveOldView) || (leaveOldRow && currentViews.nextPage == -1) || (leaveOldView && currentRows.nextPage == -1))
            {
                if (currentRows.mainPage >= 0 && currentRows.mainPage < rows.Length
                    && currentViews.mainPage >= 0 && currentViews.mainPage < rows[currentRows.mainPage].subViews.Length
                    && currentRows.mainPage == 0)
				{
					int maxCol = rows[0].subViews.Length - 1;
					if (maxColumn > 0)
					{
						maxCol = maxColumn - 1;
					}
					
					if (currentViews.mainPage == 0)
					{
                        if (onFirstPage != null)
						{
                            onFirstPage(this);
						}
						
						if (onDisableLeft != null)
						{
							onDisableLeft(this);
						}
						if (maxCol > 0 && onEnableRight != null)
						{
							onEnableRight(this);
						}
					}
					
					if (currentViews.mainPage == maxCol)
					{
                        if (onLastPage != null)
						{
                            onLastPage(this);
						}
						
						if (onDisableRight != null)
						{
							onDisableRight(this);
						}
						if (maxCol > 0 && onEnableLeft != null)
						{
							onEnableLeft(this);
						}
					}
				}
            }

            // Stored for the next frame's comparison; SetLeftRightButtons overwrites these with
            // the -2 sentinel.
            previousRows = currentRows;
            previousViews = currentViews;
        }

        /// <summary>
        /// A subview renders only when its row and its column both pass NeedToRender. The column
        /// test uses the current column positions for every row.
        /// </summary>
        void HideSubViews(ScrollPagePosition currentRows, ScrollPagePosition currentViews)
        {
            for (int row = 0; row < rows.Length; row++)
            {
                bool showRow = NeedToRender(currentRows, row, rows.Length - 1);

                for (int col = 0; col < rows[row].subViews.Length; col++)
                {
                    bool showSubView = NeedToRender(currentViews, col, rows[row].subViews.Length - 1);
                    if (rows[row].subViews[col].view != null)
                    {
                        rows[row].subViews[col].view.EnableRendering(showRow && showSubView);
                    }
                }
            }
        }
		
        /// <summary>
        /// A duplicate is logged but not rejected, so it still takes the next free slot. A third
        /// finger is logged and ignored. Each addition restarts the five-move zoom settling.
        /// </summary>
        void AddTouch(euTouchProcess process)
        {
            for (int i = 0; i < touches.Length; i++)
            {
                if (touches[i] == process)
                {
                    Debug.LogError("duplicated add...: " + process.fingerId, this);
                }
            }

            for (int i = 0; i < touches.Length; i++)
            {
                if (touches[i] == null)
                {
                    touches[i] = process;
                    
					ResetPreviousZoomDistance(5);
					
                    return;
                }
            }
            
            Debug.LogError("Failed Add Touch",this);
        }
        
        /// <summary>
        /// When two fingers were down, translation pauses for ten moves. The remaining finger moves
        /// into slot 0 so it continues scrolling.
        /// </summary>
        void RemoveTouch(euTouchProcess process)
        {
			ResetPreviousZoomDistance(5);
			if (touches[1] != null)
			{
				PauseTouchTranslation(10);
			}

            if (touches[0] == process)
			{
                touches[0] = touches[1];
				touches[1] = null;
			}
			else if ( touches[1] == process )
			{
				touches[1] = null;
			}
            else
            {
                Debug.LogError("Removing Unknow Touch: " + process.fingerId, this);
            }
        }
		
        bool IsFirstTouch(euTouchProcess process)
        {
            return touches[0] == process;
        }

        bool IsZooming()
        {
            return enableZoom && touches[1] != null;
        }

        bool IsManipulating()
        {
            return touches[0] != null;
        }

        /// <summary>
        /// Claims any touch in range, but registers it (cancelling inertia via IsManipulating) only
        /// when this view handles it first.
        /// </summary>
        public override bool HandleTouchStart(euTouchProcess process, Vector3 localTouch, bool isFirstToHandle)
        {
            bool handled = false;
            
            if (IsInClickRange(localTouch, true))
            {
                if (isFirstToHandle)
                {
                    RaiseOnClickStarted();
                    
                    // cancel inertia
                    AddTouch(process);
                }
                
                handled = true;
            }
			
			return handled;
        }
		
        /// <summary>
        /// A finger already down when it enters range is registered here, and its first delta is
        /// measured from its start position. During a pinch, fingers closer than 10% of zoomBase
        /// reuse the previous distance, giving zero zoom change. A touch leaving the range is
        /// cancelled and removed.
        /// </summary>
        public override bool HandleTouchMove(euTouchProcess process, Vector3 localTouch, bool isFirstToHandle)
        {
            bool handled = false;

            if (IsInClickRange(localTouch, false))
            {
				bool justAdded = false;
				
                if (process.IsHandling(this) == false)
                {
                    if (isFirstToHandle)
                    {
                        RaiseOnClickStarted();
                        AddTouch(process);
						
						justAdded = true;
                    }
                }

                if (IsZooming())
                {
                    if (isFirstToHandle)
                    {
                        //hold zoom ratio constant if the ratio is weird (two fingers are too close each other)
                        Vector3 d = touches[0].currentPostion - touches[1].currentPostion;
                        d.z = 0;
                        
                        float zoomDistance = d.magnitude;
                        if (zoomDistance < zoomBase * 0.1f)
                        {
                            zoomDistance = previousZoomDistance;
                        }
                        
						if ( resetPreviousZoomDistance > 0 )
						{
							resetPreviousZoomDistance--;
						}
						else {
							Zoom(zoomDistance - previousZoomDistance);
                        }
						
						previousZoomDistance = zoomDistance;
					}
                }

                if (IsFirstTouch(process))
                {
					// When user touches with two fingers, the first finger moves an unexpected long distance in its first move.
					// This causes jumping movement of contents. (at the moment of quit zooming)
					// Here we set suppress movement while this situation.
					if (isFirstToHandle)
					{
						if (pauseTouchTranslation > 0)
						{
							pauseTouchTranslation--;
						}
						else
						{
                            // A just-added touch uses its start position, so the whole movement so
                            // far is applied, spread over four eased Scroll calls.
                            Vector3 prevPos = GetLocalTouchPosition(justAdded ? process.startPosition : process.lastPosition);
                            Vector3 diff = new Vector3( -(localTouch.x - prevPos.x), localTouch.y - prevPos.y );
                            if ( justAdded )
                            {
							    scrollEaseFrames = 4;
                            }
                            Scroll(diff);
						}	
					}
                }
				
                handled = true;
            }
            else
            {
				if (process.IsHandling(this))
				{
					RaiseOnClickCanceled();
                    RaiseOnCanceledOrClicked();
					
					RemoveTouch(process);
				}
                handled = false;
            }

            return handled;
        }
		
        /// <summary>
        /// Applies the final movement unless translation is paused or a pinch is still active, then
        /// raises clicked. A touch ending out of range raises a cancel instead. Either way, a
        /// registered touch is removed.
        /// </summary>
        public override bool HandleTouchEnd(euTouchProcess process, Vector3 localTouch, bool cancel, bool isFirstToHandle)
        {
			bool handled = false;

            if (IsInClickRange(localTouch, false))
            {
                if (process.IsHandling(this))
				{
					if (isFirstToHandle)
					{
						if (pauseTouchTranslation <= 0 && !IsZooming())
						{
                            Vector3 prevPos = GetLocalTouchPosition(process.lastPosition);
                            Vector3 diff = new Vector3( -(localTouch.x - prevPos.x), localTouch.y - prevPos.y );

                            Scroll(diff);
						}
						
						RaiseOnClicked();
                        RaiseOnCanceledOrClicked();
					}
				}
				
				handled = true;
            }
            else
            {
				if (process.IsHandling(this))
				{
					RaiseOnClickCanceled();
                    RaiseOnCanceledOrClicked();
				}
                handled = false;
            }

			if (process.IsHandling(this))
			{
				RemoveTouch(process);
			}
			
			return handled;
        }

        /// <summary>
        /// Destroys the current subviews before taking the new ones. Each new view is placed at the
        /// scroller origin and named after its SubView entry, then the hierarchy is initialized
        /// again.
        /// </summary>
        public void AddSubViews(euViewRow[] views)
        {
            ResetScroll(null);
            DestroySubViewsInternal();

            this.rows = views;

            foreach (euViewRow row in rows)
            {
                foreach (SubView subView in row.subViews)
                {
                    Transform t = subView.view.transform;

                    t.parent = scroller;
                    t.localPosition = new Vector3(0, 0, 0);
                    t.localRotation = Quaternion.identity;
                    t.localScale = Vector3.one;
                    t.gameObject.name = subView.name;
                }
            }

            InitializeRecursively(this.parentView);
        }

        public void DestroySubViews()
        {
            DestroySubViewsInternal();

            InitializeRecursively(this.parent);
        }

        /// <summary>
        /// Detaching removes each view from the hierarchy at once, because Unity's Object.Destroy
        /// takes effect only at the end of the frame. Leaving rows empty makes Update return early.
        /// </summary>
        void DestroySubViewsInternal()
        {
            foreach (euViewRow row in rows)
            {
                foreach (SubView subView in row.subViews)
                {
                    subView.view.transform.parent = null;
                    Object.Destroy(subView.view.gameObject);
                }
            }
            rows = new euViewRow[0];
        }

        /// <summary>
        /// Unlike AddSubViews, the previous subviews are not destroyed and stay parented under the
        /// scroller.
        /// </summary>
        public void ReplaceSubViews(euViewRow[] views)
        {
            ResetScroll(null);

            this.rows = views;

            foreach (euViewRow row in rows)
            {
                foreach (SubView subView in row.subViews)
                {
                    Transform t = subView.view.transform;

                    t.parent = scroller;
                    t.localPosition = new Vector3(0, 0, 0);
                    t.localRotation = Quaternion.identity;
                    t.localScale = Vector3.one;
                    t.gameObject.name = subView.name;
                }
            }

            InitializeRecursively(this.parentView);
        }

        /// <summary>
        /// One page of the grid. onFocus and onUnfocus are assigned from code and invoked by
        /// TriggerFocusEvents.
        /// </summary>
        [System.Serializable]
        public class SubView
        {
            public string        name;
            public euView        view;

            [HideInInspector]
            public Delegates.Action onFocus;
            [HideInInspector]
            public Delegates.Action onUnfocus;
        }

        [System.Serializable]
        public class euViewRow
        {
            public SubView[] subViews;
        }
        
        /// <summary>
        /// mainPage is the page at or just past the position. nextPage is the page before it while
        /// between two pages, -1 when resting, and -2 only as the initial sentinel.
        /// </summary>
        private class ScrollPagePosition
        {
            public int mainPage;
            public int nextPage;
            
            public ScrollPagePosition(int iMainPage, int iNextPage)
            {
                mainPage    = iMainPage;
                nextPage    = iNextPage;
            }
        }
        #endregion
    }
}
