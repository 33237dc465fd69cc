/*
 * Provides the shared base for UI nodes: a node tree built by walking transforms, a click
 * behaviour per node, and hit-testing of touches down that tree. A canvas calls
 * InitializeRecursively, which gathers descendant nodes as children and runs Initialize then
 * Layout on each node before recursing. It then sorts child views by camera distance and ends with
 * AfterChildInitialized. HandleTouchStartRecursively orders hit children by sorting layer, order
 * in layer and input distance, and lets them respond before the node itself. It registers each
 * accepting node with the euTouchProcess, so later moves and ends reach it. Screen positions
 * become node-local through the canvas camera.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Delegates;

namespace Ixviro.V1_0
{
    public abstract class euBase : Dispatcher
    {
        /// <summary>
        /// Ignore rejects a touch for this node and its whole subtree. Clickable and
        /// ClickableInverted let the node itself handle a touch. Any other value, such as
        /// PassThrough, only lets children respond.
        /// </summary>
        public euClickBehavior clickBehavior;
        public bool stickyButton = true;
        private Transform _root;

        /// <summary>
        /// Caches the transform on first access.
        /// </summary>
        public Transform root
        {
            get
            {
                if (_root == null)
                {
                    _root = transform;
                }
                return _root;
            }
        }

        protected euCanvas _canvas;

        /// <summary>
        /// Resolved lazily from the euBase that SceneHelper.SearchUpwardsFor returns from the
        /// parent transform, asking it for its canvas in turn, so the chain ends at an euCanvas
        /// that returns itself. If nothing is found it stays null and is searched again on the next
        /// read. InitializeRecursively can also set it directly.
        /// </summary>
        public virtual euCanvas canvas
        {
            get
            {
                if (_canvas == null)
                {
                    euBase euTarget = SceneHelper.SearchUpwardsFor<euBase>(root.parent);
                    if (euTarget != null) _canvas = euTarget.canvas;
                }
                return _canvas;
            }
        }

        public bool dbgShowLine;
        public bool disableRenderingAfterInit;
        [NonSerialized]
        public euBase parent;
        /// <summary>
        /// euBase components on the nearest descendant transforms that carry any. Transforms
        /// without one are searched through, not listed.
        /// </summary>
        [NonSerialized]
        public euBase[] children;
        [NonSerialized]
        public euView[] childViews;
        /// <summary>
        /// Every euBase in the subtree, inactive ones included, and this node itself, as
        /// GetComponentsInChildren counts the own game object.
        /// </summary>
        [NonSerialized]
        public euBase[] allChildren;
        [NonSerialized]
        public MeshRenderer[] meshRenderers;

        [NonSerialized]
        public float width;
        [NonSerialized]
        public float height;
        [NonSerialized]
        public bool mark;

        [NonSerialized]
        public float distanceFromCamera;

        protected Anim2d anim2d;

        protected bool isRenderingEnabled = true;

        public virtual void Initialize(bool forEditor) { }

        // this method is called while initializing views in top-bottom order
        public virtual void Layout(bool forEditor) { }
        public virtual void AfterChildInitialized(bool forEditor) { }
        /// <summary>
        /// A positive result marks the touch as hitting. The default -1 means an override is needed
        /// before either hit test will consider this child.
        /// </summary>
        public virtual float GetInputDistance(Vector3 localTouch) { return -1; }

        // interaction events
        public virtual bool CanHandleTouch(Vector3 localTouch) { return false; }
        public virtual bool HandleTouchStart(euTouchProcess process, Vector3 localTouch, bool isFirstToHandle) { return false; }
        public virtual bool HandleTouchMove(euTouchProcess process, Vector3 localTouch, bool isFirstToHandle) { return false; }
        public virtual bool HandleTouchEnd(euTouchProcess process, Vector3 localTouch, bool cancel, bool isFirstToHandle) { return false; }
        public virtual bool NeedToUpdateLocator()
        {
            return false;
        }

        /// <summary>
        /// Projects the screen point to the depth of the root as seen by the canvas camera, then
        /// into the root's local space. For example, a root 10 units in front of the camera
        /// converts the point at z = 10. Needs canvas and its camera to be resolvable.
        /// </summary>
        public Vector3 GetLocalTouchPosition(Vector3 touchPosition)
        {
            float distance = canvas.cam.WorldToViewportPoint(root.position).z;
            Vector3 testPoint = new Vector3(touchPosition.x, touchPosition.y, distance);
            Vector3 worldTouch = canvas.cam.ScreenToWorldPoint(testPoint);
            Vector3 localTouch = root.InverseTransformPoint(worldTouch);
            return localTouch;
        }

        public void EnableRendering(Dispatcher sender)
        {
            EnableRendering(true);
        }

        public void DisableRendering(Dispatcher sender)
        {
            EnableRendering(false);
        }        

        public void MakeClickable(Dispatcher sender = null)
        {
            clickBehavior = euClickBehavior.Clickable;
        }

        public void MakeClickableInverted(Dispatcher sender)
        {
            clickBehavior = euClickBehavior.ClickableInverted;
        }

        public void MakeClickIgnored(Dispatcher sender = null)
        {
            clickBehavior = euClickBehavior.Ignore;
        }

        public void MakeClickPassThrough(Dispatcher sender = null)
        {
            clickBehavior = euClickBehavior.PassThrough;
        }

        /// <summary>
        /// Sets the flag on every node in allChildren, this one included, then toggles the game
        /// object only when its own active state differs. Needs allChildren, so it only works after
        /// InitializeRecursively.
        /// </summary>
        public void EnableRendering(bool enable)
        {
            for (int i = 0; i < allChildren.Length; i++)
            {
                euBase eu = allChildren[i];
                eu.isRenderingEnabled = enable;
            }
            if (gameObject.activeSelf != enable) gameObject.SetActive(enable);
        }

        /// <summary>
        /// Depth-first walk. A transform with one or more euBase components adds all of them and
        /// stops the descent there, while a transform with none is searched through. Each collected
        /// node gets this node as parent, and euViews also go to the view list.
        /// </summary>
        private void PopulateChildList(List<euBase> list, List<euView> listView, Transform root)
        {
            // Traverse childen transform
            int len = root.childCount;
            for (int i = 0; i < len; i++)
            {
                Transform child = root.GetChild(i);
                euBase[] ebs = child.GetComponents<euBase>();
                if (ebs.Length > 0)
                {
                    for (int j = 0; j < ebs.Length; j++)
                    {
                        euBase eb = ebs[j];
                        list.Add(eb);
                        eb.parent = this;

                        euView ev = eb as euView;
                        if (ev != null)
                        {
                            listView.Add(ev);
                        }
                    }
                }
                else
                {
                    // not found euBase, traverse its child
                    PopulateChildList(list, listView, child);
                }
            }
        }

        /// <summary>
        /// Rebuilds the node lists, then runs Initialize and Layout here before recursing, so each
        /// node is set up before any of its children.
        /// </summary>
        protected void InitializeRecursively(euBase parentView, bool forEditor = false, euCanvas canvas = null)
        {
            // if not initialized yet, collect children
            List<euBase> children_ = new List<euBase>();
            List<euView> childViews_ = new List<euView>();
            if (canvas != null) _canvas = canvas;

            PopulateChildList(children_, childViews_, root);
            // children and allChildren are always rebuilt. In editor mode an existing childViews
            // array is kept.
            children = children_.ToArray();
            if (!forEditor || childViews == null) childViews = childViews_.ToArray();
            allChildren = GetComponentsInChildren<euBase>( true );
            anim2d = GetComponent<Anim2d>();

            // Initialize
            euView ev = this as euView;
            // A view records the nearest view above it as parentView and becomes the parentView
            // for its subtree. Other nodes pass the one they received through unchanged.
            if (ev != null)
            {
                ev.parentView = parentView;
                parentView = this;
            }
            Initialize(forEditor);
            Layout(forEditor);
            for (int i = 0; i < children.Length; i++)
            {
                // Passes the canvas argument, not _canvas, so a call without a canvas leaves
                // children to resolve theirs lazily.
                children[i].InitializeRecursively(parentView, forEditor, canvas);
            }

            // Sorting childViews by distance from camera
            Array.Sort<euBase>(childViews, delegate (euBase left, euBase right)
            {
                // Positive when left is farther, giving ascending distanceFromCamera, nearest
                // first. The sort runs after the children's Initialize, which may set these
                // distances.
                if (right.distanceFromCamera < left.distanceFromCamera) return 1;
                else if (right.distanceFromCamera > left.distanceFromCamera) return -1;
                return 0;
            });

            AfterChildInitialized(forEditor);

            meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
        }

        /// <summary>
        /// Reruns only Layout, parent before children, on the children array that
        /// InitializeRecursively built.
        /// </summary>
        public void RecursivelyReInitializeLayout()
        {
            Layout(  false );
            for (int i = 0; i < children.Length; i++)
            {
                children[i].RecursivelyReInitializeLayout();
            }
        }

        // Use this for initialization
        protected void Start()
        {
            // Every node is marked as not rendering at once. The object itself is hidden later,
            // and the flag is cleared so this happens only once.
            if (disableRenderingAfterInit)
            {
                disableRenderingAfterInit = false;
                for (int i = 0; i < allChildren.Length; i++)
                {
                    euBase eu = allChildren[i];
                    eu.isRenderingEnabled = false;
                }
                UpdateMgr.Inst.StartSequence(null, DoDisableRenderingAfterInit());
            }
        }

        IEnumerator DoDisableRenderingAfterInit()
        {
            // Waits until Text.Inst exists and reports ready, then one more yield, before
            // deactivating the object.
            while (Text.Inst == null || (!Text.Inst.isReady))
            {
                yield return null;
            }

            yield return null;

            EnableRendering(false);
        }

        // Can respond to the touch
        public bool CanRespondToTouch(Vector3 touchPosition, Vector3 localTouch)
        {
            // Answers whether this node or any descendant would accept the touch, without starting
            // it. Children are tried in array order, unsorted, and the first active child that
            // responds decides.
            if (clickBehavior == euClickBehavior.Ignore)
                return false;

            List<Node> nodes = new List<Node>();
            for (int i = 0; i < children.Length; i++)
            {
                euBase target = children[i];
                if (target == null)
                    continue;

                Vector3 lt = target.GetLocalTouchPosition(touchPosition);
                float z = target.GetInputDistance(lt);
                if(z > 0)
                {
                    Node node = new Node();
                    node.localTouch = lt;
                    node.target = children[i];
                    node.dist = z;
                    nodes.Add(node);
                }
            }
            int n = nodes.Count;
            if(n > 0)
            {
                for (int i = 0; i < n; i++)
                {
                    Node node = nodes[i];
                    euBase target = node.target;
                    // Recurses with the child's own local point, so each level tests in its own
                    // space.
                    if (target && target.gameObject.activeInHierarchy && target.CanRespondToTouch(touchPosition, node.localTouch))
                        return true;
                }
            }

            // Reached only when no child responds, so the node itself is tested last.
            if ((clickBehavior == euClickBehavior.Clickable || clickBehavior == euClickBehavior.ClickableInverted)
                && CanHandleTouch(localTouch))
            {
                return true;
            }

            return false;
        }

        // Find actual touch target
        public void HandleTouchStartRecursively(euTouchProcess process, Vector3 touchPosition, Vector3 localTouch, ref bool isFirstToHandle)
        {
            // The ref flag turns false once any node accepts. Nodes after that are still called
            // and may register as extra handlers.
            if (clickBehavior == euClickBehavior.Ignore)
                return;

            List<Node> nodes = new List<Node>();
            for (int i = 0; i < children.Length; i++)
            {
                euBase target = children[i];
                if (target == null)
                    continue;

                Vector3 lt = target.GetLocalTouchPosition(touchPosition);
                float z = target.GetInputDistance(lt);
                // Only children whose input distance is positive take part in sorting and
                // recursion.
                if (z > 0)
                {
                    Node node = new Node();
                    node.localTouch = lt;
                    node.target = children[i];
                    node.dist = z;
                    // The sorting values come from the child's own renderer, else one among its
                    // children including disabled ones, else one in its parents.
                    Renderer rd = target.GetComponent<Renderer>();
                    if (rd == null) rd = SceneHelper.GetComponentInChildrenIncludingDisabled<Renderer>(target);
                    if (rd == null) rd = target.GetComponentInParent<Renderer>();
                    if (rd != null)
                    {
                        node.sortLayerValue = SortingLayer.GetLayerValueFromID(rd.sortingLayerID);
                        node.sortOrderInLayer = rd.sortingOrder;
                    }
                    else
                    {
                        // With no renderer the child sorts behind every layer. sortOrderInLayer
                        // then stays 0.
                        node.sortLayerValue = int.MinValue;
                    }
                    nodes.Add(node);
                }
            }

            int n = nodes.Count;
            if (n > 0)
            {
                // Higher sorting layer value first, then higher order in layer, then larger dist
                // first.
                nodes.Sort(delegate (Node x, Node y)
                {
                    if (x.sortLayerValue == y.sortLayerValue)
                    {
                        if (x.sortOrderInLayer == y.sortOrderInLayer)
                        {
                            // For example, x at 2.0 and y at 2.5 give 5000, so y sorts ahead.
                            // Differences below 0.0001 truncate to 0 and compare equal.
                            return (int)((y.dist - x.dist) * 10000f);
                        }
                        return y.sortOrderInLayer - x.sortOrderInLayer;
                    }
                    else return y.sortLayerValue.CompareTo(x.sortLayerValue);
                });
                for (int i = 0; i < n; i++)
                {
                    Node node = nodes[i];
                    euBase target = node.target;
                    if (target && target.gameObject.activeInHierarchy)
                        target.HandleTouchStartRecursively(process, touchPosition, node.localTouch, ref isFirstToHandle);
                }
            }

            // Asked after all children, with whatever isFirstToHandle they left.
            if (clickBehavior == euClickBehavior.Clickable || clickBehavior == euClickBehavior.ClickableInverted)
            {
                bool result = HandleTouchStart(process, localTouch, isFirstToHandle);
                if (result)
                {
                    // Registers with the flag still as passed in, so only a node that accepted
                    // while first becomes the process's current handler.
                    process.Register(this, isFirstToHandle);
                    isFirstToHandle = false;
                }
            }
        }

        /// <summary>
        /// One hit child with its local touch, input distance and sorting values, used only for
        /// ordering within one call.
        /// </summary>
        class Node
        {
            public Vector3 localTouch;
            public euBase target;
            public float dist;
            public int sortLayerValue;
            public int sortOrderInLayer;
        }
    }
}
