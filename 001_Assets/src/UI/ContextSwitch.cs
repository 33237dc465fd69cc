using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Src.Managers;

namespace Ixviro.V1_1
{
    public class TransitionConfig
    {
        public TransType transitionType;
        public bool hidePreviousUI = true;
        public bool clearStack;
        public bool waitForTransition = true;
        public float transitionDelay = 0f;

        public TransitionConfig()
        {

        }

        public TransitionConfig(bool shouldHidePrevUI, TransType tType, bool clearStack = false)
        {
            hidePreviousUI = shouldHidePrevUI;
            transitionType = tType;
            waitForTransition = false;
            transitionDelay = 0f;
            this.clearStack = clearStack;
        }
    }

    public class ContextSwitchActions
    {
        public Delegates.Action<System.Object, Delegates.Action<IContextSwitchUI>> showAction;
        public Delegates.ActionWithReturn<CoroutineHandle, System.Object> hideAction;
    }

    /**
     * There should not be more than one of these.
     * A class managing the screen-based hud of the game that handles UI menu state.
     * It tracks the duplicate ui screens that are stacked onto eachother and their
     * transitions and fadings.
     * Minimally, we need to store the reference to the GameObject, its type for caching in "InstanceGetter",
     * and its custom data which is used by the owner to show and hide it.
     * This class makes the assumption that when a ui screen has been dismissed, if there was a ui screen below
     * it on the context switch it will become shown by default without reinitializing its custom data.
     *
     * Note: We actually may want to drop the custom data. We can keep an indent count as to how deep into the stack
     * the current UI type is. This means just calling PresentUI will present *whatever* was there last.
     * One scenario where this could be problematic? Where if there are two instances of the ui screen, but super mario style,
     * there's state transitions to move between instances. IE, instance 1, instance 2 share a state, but affect things differently.
     * If a state isn't shared between them, then you can't argue that they are the same type anyways, as its own feature.
     * Decision: So long as this functionality isn't needed, don't add it unless its needed..
     */
    public class ContextSwitch
    {
        static Dictionary<Type, Delegates.ActionWithReturn<IContextSwitchUI>> typeToInstDict;

        static ContextSwitch()
        {
            typeToInstDict = new Dictionary<Type, Delegates.ActionWithReturn<IContextSwitchUI>>()
            {
                {typeof(IslandController), () => { return IslandController.CurrentController; } }
            };
            uiStack = new Stack<UIHistory>();
            baseLayerUI = new UIHistory();
        }

        private class UIHistory
        {
            public IContextSwitchUI uiInst;
            public Type uiType;
            public TransitionConfig transCfg = new TransitionConfig(false, TransType.NONE);
            public object uiShowCfg;
        }

        static Stack<UIHistory> uiStack;
        static UIHistory baseLayerUI;

        public static bool CheckIsRegistered(Type type)
        {
            return typeToInstDict.ContainsKey(type);
        }

        public static IContextSwitchUI GetInst(Type type)
        {
            Delegates.ActionWithReturn<IContextSwitchUI> getter = null;
            if (typeToInstDict.TryGetValue(type, out getter))
            {
                return getter.Invoke();
            }

            return null;
        }

        public static CoroutineHandle PresentBaseUI<T>(TransitionConfig transCfg = null, System.Object uiShowCfg = null)
			where T : IContextSwitchUI
        {
            CoroutineHandle sH = null;
            if (typeof(T) == typeof(IslandController))
            {
                return UpdateMgr.Inst.StartSequence(DoPresentIsland(transCfg, uiShowCfg));
            }
            else if (typeof(T) == typeof(WorldMapController))
            {
                return null;
            }

            return sH;
        }

        static IEnumerator DoPresentIsland(TransitionConfig transCfg, System.Object uiShowCfg)
        {
            bool waitingForIsland = true;
            bool islandNotFound = false;
            IslandController.ShowConfig showCfg = uiShowCfg == null ? new IslandController.ShowConfig() : uiShowCfg as IslandController.ShowConfig;
            if (showCfg.trackId == -1 || showCfg.islandId == -1)
            {
                if (IslandController.CurrentController != null)
                {
                    showCfg.trackId = IslandController.CurrentController.trackID;
                    showCfg.islandId = IslandController.CurrentController.islandID;
                }
                else
                {
                    TPL.Warn("Do Present Island fallback plan is used!");

                    if (WorldMapSwitch.Inst == null)
                    {
                        showCfg.trackId = PlayfieldDataDB.MAIN_TRACK_ID;
                        showCfg.islandId = 1;
                    }
                    else
                    {
                        showCfg.trackId = WorldMapSwitch.Inst.LastPlayedTrack;
                        
                        IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetIslandInfoThroughLevelNum(
                            showCfg.trackId, WorldMapSwitch.Inst.LastPlayedLevel
                        );
                        showCfg.islandId = islandInfo == null ? 1 : islandInfo.islandID;
                    }
                }
            }

            IslandController.GetIslandController(showCfg.trackId, showCfg.islandId, (IslandController iCtrl) =>
            {
                if (iCtrl == null)
                {
                    islandNotFound = true;
                }
                else
                {
                    IslandController.CurrentController = iCtrl;
                }

                waitingForIsland = false;
            });
            
            DownloadProgressTracker.Show();

            while (waitingForIsland)
            {
                yield return null;
            }

            DownloadProgressTracker.Hide();

            if (islandNotFound)
            {
                yield break;
            }

            yield return DoPresent(typeof(IslandController), transCfg, showCfg, true);
        }

        public static CoroutineHandle Present(Type type, TransitionConfig transCfg = null, System.Object uiShowCfg = null)
        {
            return UpdateMgr.Inst.StartSequence(DoPresent(type, transCfg, uiShowCfg));
        }

        static IEnumerator DoPresent(Type type, TransitionConfig transCfg, System.Object uiShowCfg, bool isBaseUI = false)
        {
            if (!CheckIsRegistered(type))
            {
                Debug.LogError(string.Format("Type {0} is not registered with ContextSwitch InstanceGetter.", type.ToString().ToUpper()));
                yield break;
            }
            if (transCfg == null)
            {
                transCfg = new TransitionConfig();
            }

            if (transCfg.transitionType != TransType.NONE)
            {
                yield return TransitionManager.TransitionIn(transCfg.transitionType);
            }

            UIHistory cHistory = isBaseUI ? baseLayerUI : new UIHistory();

            cHistory.uiType = type;
            cHistory.transCfg = transCfg;

            if (uiShowCfg != null)
            {
                cHistory.uiShowCfg = uiShowCfg;
            }

            IContextSwitchUI uiGetter = ContextSwitch.GetInst(type);

            if (uiGetter != null)
            {
                uiGetter.CSShow(cHistory.uiShowCfg);
                cHistory.uiInst = uiGetter;
            }
            else
            {
                bool waitingForShow = true;
                
                PrefabInstance.UseType(type, () => ContextSwitch.GetInst(type) != null , () =>
                {
                    cHistory.uiInst = ContextSwitch.GetInst(type);
                    waitingForShow = false;
                });
                while (waitingForShow)
                {
                    yield return null;
                }
                
                cHistory.uiInst.CSShow(cHistory.uiShowCfg);
            }

            if (transCfg.hidePreviousUI)
            {
                HudController.Inst.UpdateHud(cHistory.uiInst);
            }


            if (!isBaseUI)
            {
                var enumerator = uiStack.GetEnumerator();
                enumerator.MoveNext();
                while(enumerator.MoveNext())
                {
                    UIHistory cUI = enumerator.Current;
                    if (cUI != null)
                    {
                        if (transCfg.hidePreviousUI)
                        {
                            cUI.uiInst.CSHide();
                        }
                        if (cUI.transCfg.hidePreviousUI)
                        {
                            break;
                        }
                    }
                }

                uiStack.Push(cHistory);
            }

            if (transCfg.transitionType != TransType.NONE)
            {
                yield return TransitionManager.TransitionOut();
            }
        }

        public static CoroutineHandle Dismiss(TransitionConfig transCfg = null)
        {
            return UpdateMgr.Inst.StartSequence(DoDismiss(transCfg));
        }

        static IEnumerator DoDismiss(TransitionConfig transCfg)
        {
            UIHistory cHistory = uiStack.Peek();
            if (!CheckIsRegistered(cHistory.uiType))
            {
                Debug.LogError(string.Format("Type {0} is not registered with ContextSwitch InstanceGetter.", cHistory.uiType.ToString().ToUpper()));
                yield break;
            }

            if (transCfg == null)
            {
                transCfg = cHistory.transCfg;
            }

            if (transCfg.transitionType != TransType.NONE)
            {
                if (transCfg.waitForTransition)
                {
                    yield return TransitionManager.TransitionIn(TransType.CLOUDS, transCfg.transitionDelay);
                }
                else
                {
                    UpdateMgr.Inst.StartSequence(TransitionManager.TransitionIn(TransType.CLOUDS, transCfg.transitionDelay));
                }
            }

            cHistory.uiInst.CSHide();
            uiStack.Pop();

            if (cHistory.transCfg.hidePreviousUI)
            {
                IEnumerator it = uiStack.GetEnumerator();
                while (it.MoveNext())
                {
                    cHistory = it.Current as UIHistory;
                    if (cHistory != null)
                    {

                        if (cHistory.uiInst != null)
                        {
                            cHistory.uiInst.CSShow(cHistory.uiShowCfg);
                        }
                        else
                        {
                            var uiType = cHistory.uiType;
                            var uiShowCfg = cHistory.uiShowCfg;

                            PrefabInstance.UseType(uiType, () => ContextSwitch.GetInst(uiType) != null, () =>
                            {
                                cHistory.uiInst = ContextSwitch.GetInst(uiType);
                                cHistory.uiInst.CSShow(uiShowCfg);
                            });
                        }

                        if (cHistory.transCfg.hidePreviousUI)
                        {
                            HudController.Inst.UpdateHud(cHistory.uiInst);
                            break;
                        }
                    }
                }
            }




            if (transCfg.transitionType != TransType.NONE)
            {
                yield return TransitionManager.TransitionOut();
            }
        }

        public void DismissAll()
        {

        }
    }
}
