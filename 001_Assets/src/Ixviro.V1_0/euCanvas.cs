/*
 * Roots a UI tree at a node that sizes itself to its camera's view. Awake builds the whole tree
 * through SetCanvas, in editor mode when the application is not playing. Initialize scales the
 * root so local coordinates from -1 to 1 span the visible screen, widens or narrows an optional
 * background for screens narrower than the reference aspect, and derives pixelRatio. Start gives
 * text fields sorting pivots and copies sorting values from a mesh renderer below.
 * NeedToUpdateLocator reports camera movement.
 */
using UnityEngine;
using System;

namespace Ixviro.V1_0 {
    [ExecuteInEditMode]
	public class euCanvas : euBase
    {
        // skin value from root node
        public Transform background;
		public bool modalDialog;

		/// <summary>
		/// Uses the assigned camera if set. Otherwise the getter searches upwards from the root,
		/// then asks SceneHelper for a main camera on this object's layer, caching whichever is
		/// found.
		/// </summary>
		public Camera _cam;
		public Camera cam
		{
			get
			{
				if (_cam == null)
				{
                    _cam = SceneHelper.SearchUpwardsFor<Camera>(root);
                }
				if (_cam == null)
				{
					_cam = SceneHelper.GetMainCamera(gameObject.layer, true);
				}
				return _cam;
			}
			private set { _cam = value; }
		}

        public Camera camForLayout;

        private Camera camForUpdateLocatorCheck;
        private Transform camTransForUpdateLocatorCheck;
        private Vector3 camPosForUpdateLocatorCheck;

        private Vector3 backgroundBaseScale;
        private bool backgroundBaseScaleSet;

        [NonSerialized]
		public float pixelRatio = 1;
        [NonSerialized]
        public float invPixelRatio = 1;
        /// <summary>
        /// With the default 960x640 the reference aspect is 1.5.
        /// </summary>
        public Vector2 referenceCanvasSize = new Vector2(960, 640);

        public float dpiRatio
        {
            get
            {
                return DeviceInfo.DPI * invPixelRatio;
            }
        }

        public int sortLayerID;
        public int sortOrder;

        protected override void Awake()
        {
            base.Awake();

			if (Application.isPlaying)
				SetCanvas( false );
			else
				SetCanvas( true );
		}

        /// <summary>
        /// Hides the base Start and calls it first, so the base rendering behaviour still runs. The
        /// NeedToUpdateLocator call records the current camera position and discards the result, so
        /// later checks report only real movement.
        /// </summary>
        protected new void Start()
        {
            base.Start();
            SetUpMeshBound();
            NeedToUpdateLocator();
            MeshRenderer co = SceneHelper.GetComponentInChildrenIncludingDisabled<MeshRenderer>(gameObject);
            if (co != null)
            {
                sortLayerID = co.sortingLayerID;
                sortOrder = co.sortingOrder;
            }
            else
            {
                Debug.LogError("This skin mesh doesn't have " + gameObject.name);
            }
        }

        /// <summary>
        /// A text field without a pivot gets the root of the euSortingPivot found upwards from it
        /// toward this canvas, or the canvas root if there is none, then recomputes its bounds.
        /// </summary>
        void SetUpMeshBound()
        {
            TextField[] tfs = GetComponentsInChildren<TextField>();
            foreach (TextField tf in tfs)
            {
                if (tf.sortingPivot == null)
                {
                    euSortingPivot sp = SceneHelper.SearchUpwardsFor<euSortingPivot>(tf.transform, root);
                    tf.sortingPivot = sp ? sp.root : root;
                    tf.RecalculateBounds();
                }
            }
        }

        /// <summary>
        /// Ends the lazy canvas lookup in euBase at this node.
        /// </summary>
        public override euCanvas canvas
        {
            get
            {
                return this;
            }
        }

		public void RedrawCanvas(Dispatcher sender)
		{
			SetCanvas( false );
		}

		/// <summary>
		/// Passes itself as both parent view and canvas, so every node in the tree gets this as its
		/// canvas during the walk.
		/// </summary>
		public void SetCanvas( bool forEditor )
        {
            InitializeRecursively(this, forEditor, this);
        }

        public override void Initialize(bool forEditor)
        {
            // camForLayout, when set, replaces cam for sizing only.
            Camera cam_ = camForLayout;
            if (!cam_) cam_ = cam;

            Vector3 displace = cam_.transform.position - root.position;
            distanceFromCamera = displace.magnitude;

			if ( Application.isPlaying )
			{
				width = Screen.width;
				height = Screen.height;
			}
			else
			{
				width = cam_.pixelWidth;
				height = cam_.pixelHeight;
			}
			float screenRatio = width / height;

			float camViewingHalfAngleY = cam_.fieldOfView / 2f;
			float camViewingHalfPointY = distanceFromCamera * Mathf.Tan(camViewingHalfAngleY * Mathf.Deg2Rad);
			
			Vector3 camPointAboveCenterYInWorld = new Vector3();
			camPointAboveCenterYInWorld = cam_.transform.InverseTransformPoint(cam_.transform.position + cam_.transform.forward * distanceFromCamera + cam_.transform.up * (camViewingHalfPointY));
			Vector3 camPointBelowCenterYInWorld = new Vector3();
			camPointBelowCenterYInWorld = cam_.transform.InverseTransformPoint(cam_.transform.position + cam_.transform.forward * distanceFromCamera - cam_.transform.up * (camViewingHalfPointY));
			float heightOfCamerasViewingBound = camPointAboveCenterYInWorld.y - camPointBelowCenterYInWorld.y;
			// World height per pixel at the root's distance, halved. For example, a 10-unit view
			// on a 960x640 screen gives 0.0078125 and a scale of (7.5, 5, 1), half the visible
			// width and height.
			float ratio = (heightOfCamerasViewingBound / (height)) * 0.5f;

            // Skips scaling when a product is NaN, such as zero width and height giving infinity
            // times zero.
            if (!float.IsNaN(ratio * width) && !float.IsNaN(ratio * height))
            {
                root.localScale = new Vector3(ratio * width, ratio * height, 1);
            }

            float scaleX;
			float scaleY;
			float scaleRatio;
			// Applies only at runtime and only to screens narrower than the reference aspect. For
			// example, 1024x768 gives 1.0667 / 1.2, about 0.889 times the base scale. The base
			// scale is captured once, so repeated redraws do not compound.
			if (!forEditor && background != null && screenRatio < referenceCanvasSize.x / referenceCanvasSize.y)
			{
				scaleX = width / referenceCanvasSize.x;
				scaleY = height / referenceCanvasSize.y;
				scaleRatio = scaleX / scaleY;

				if (!backgroundBaseScaleSet)
				{
					backgroundBaseScale = background.localScale;
					backgroundBaseScaleSet = true;
				}

				// scale up background mesh to cover whole screen
				background.localScale = backgroundBaseScale * scaleRatio;
			}

			// clear changed transform values
			root.localPosition = new Vector3(root.localPosition.x, root.localPosition.y, root.localPosition.z);
            // Rotation is reset each time so the scaled root stays aligned with the camera.
            root.localRotation = Quaternion.identity;

            // pixelRatio takes the smaller axis ratio. For example, 1024x768 gives 1.0667 against
            // 1.2, so pixelRatio is about 1.0667 and invPixelRatio 0.9375, which dpiRatio then
            // uses.
            float xRatio = width / referenceCanvasSize.x;
            float yRatio = height / referenceCanvasSize.y;
            if (xRatio <= yRatio) pixelRatio = xRatio;
            else pixelRatio = yRatio;

            invPixelRatio = 1f / pixelRatio;
        }

        /// <summary>
        /// Returns true when the camera has moved more than about 0.0316 units since the last true
        /// result. The stored position changes only then, so slow drift builds up until it passes
        /// the threshold.
        /// </summary>
        public override bool NeedToUpdateLocator()
        {
            Camera cam_ = cam;
            if ( camForUpdateLocatorCheck != cam_)
            {
                camForUpdateLocatorCheck = cam_;
                camTransForUpdateLocatorCheck = cam_.transform;
            }
            Vector3 camPosNow = camTransForUpdateLocatorCheck.position;
            if ( ( camPosForUpdateLocatorCheck - camPosNow ).sqrMagnitude > 0.001f )
            {
                camPosForUpdateLocatorCheck = camPosNow;
                return true;
            }
            return false;
        }

        public bool HandleClick(Vector3 click)
        {
            return true;
        }
	}
}
