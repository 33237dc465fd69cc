using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IxnoLio.Utils;
using Raltero.Api;
using Ixviro.V1_1;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The target of the scene-wired event calls below.
    public class FrameworkProbe : MonoBehaviour
    {
        public List<string> calls = new List<string>();

        public void Hit()
        {
            calls.Add("hit");
        }

        public void Sent(Ixviro.V1_0.Dispatcher sender)
        {
            calls.Add("sent by " + sender.name);
        }

        // a waitable call: the event goes on after that many seconds
        public float WaitHalf()
        {
            calls.Add("wait");
            return 0.5f;
        }
    }

    public class FrameworkScreens : Ixviro.V1_0.DynamicDispatcher
    {
        public void Show(string screen)
        {
            Raise(screen);
        }
    }

    [CanUnloadPrefabInstance]
    public class FrameworkDialog : MonoBehaviour
    {
        public static FrameworkDialog Inst;

        void Awake()
        {
            Inst = this;
        }
    }

    public static class FrameworkEvalTarget
    {
        public static string last;

        public static bool Eligible(string name, int level)
        {
            last = name + level;
            return level > 3;
        }
    }

    public class FrameworkTests : IDisposable
    {
        enum Evt { Ping }

        readonly List<GameObject> made = new List<GameObject>();
        readonly List<CoroutineHandle> started = new List<CoroutineHandle>();

        GameObject Make(string name)
        {
            GameObject go = new GameObject(name);
            made.Add(go);
            return go;
        }

        public void Dispose()
        {
            Time.timeScale = 1f;
            foreach (CoroutineHandle h in started)
            {
                UpdateMgr.Inst.StopSequence(h, true);
            }
            foreach (GameObject go in made)
            {
                if (go)
                {
                    UnityEngine.Object.DestroyImmediate(go);
                }
            }
        }

        static EventCallback Calls(FrameworkProbe probe, params string[] methods)
        {
            EventCallback cb = new EventCallback();
            foreach (string m in methods)
            {
                SerializedCall call = new SerializedCall();
                call.target = new ObjectByPath();
                call.target.obj = probe;
                call.methodName = m;
                call.args = new SerializablePrimitive[0];
                call.waitable = m == "WaitHalf";
                cb.Add(call);
            }
            return cb;
        }

        [Fact]
        public void TimeSignal_CallsItsEventsOnTheLoop_UntilStopped()
        {
            GameObject go = Make("signal");
            FrameworkProbe probe = go.AddComponent<FrameworkProbe>();
            TimeSignal signal = go.AddComponent<TimeSignal>();
            TimeSignal.EventData at = new TimeSignal.EventData();
            at.callback = Calls(probe, "Hit");
            signal.data = new[] { at };
            at.time = 0.25f;
            signal.autoRestart = true;
            Assert.NotNull(UpdateMgr.InstGuaranteed);
            PlayerLoop.RunFrames(1, 0.1f);

            signal.doStartTimeSignal();
            PlayerLoop.RunFrames(2, 0.1f);
            Assert.Empty(probe.calls);
            PlayerLoop.RunFrames(1, 0.1f);
            Assert.Single(probe.calls);
            PlayerLoop.RunFrames(3, 0.1f);
            Assert.Equal(2, probe.calls.Count);

            signal.stopTimeSignal();
            PlayerLoop.RunFrames(10, 0.1f);
            Assert.Equal(2, probe.calls.Count);
        }

        [Fact]
        public void EventStates_EnterCallback_WaitsOnAWaitableCallBeforeTheNext()
        {
            GameObject go = Make("states");
            go.SetActive(false);
            FrameworkProbe probe = go.AddComponent<FrameworkProbe>();
            EventStates states = go.AddComponent<EventStates>();
            EventStates.State idle = new EventStates.State { state = "idle", onEnter = new EventCallback() };
            EventStates.State open = new EventStates.State { state = "open", onEnter = Calls(probe, "WaitHalf", "Hit") };
            states.states = new[] { idle, open };
            states.transitions = new EventStates.Transition[0];
            go.SetActive(true);
            Assert.Equal("idle", states.currentState);

            CoroutineHandle entering = states.WaitForChangeStateTo("open");
            Assert.Equal(new[] { "wait" }, probe.calls);
            PlayerLoop.RunFrames(4, 0.1f);
            Assert.Equal(new[] { "wait" }, probe.calls);
            Assert.False(entering.IsDone);
            PlayerLoop.RunFrames(2, 0.1f);
            Assert.Equal(2, probe.calls.Count);
            Assert.True(entering.IsDone);
            Assert.Equal("open", states.currentState);
        }

        IEnumerator Counting(List<int> ticks, object wait)
        {
            for (int i = 0; ; i++)
            {
                ticks.Add(i);
                yield return wait;
            }
        }

        [Fact]
        public void Sequences_KeepTheirClock_PauseWhenAsked_AndEndWithTheirOwner()
        {
            UpdateMgr mgr = UpdateMgr.InstGuaranteed;
            List<int> game = new List<int>(), real = new List<int>(), pausable = new List<int>(), owned = new List<int>();
            started.Add(mgr.StartSequence(Counting(game, 1f)));
            started.Add(mgr.StartSequence(Counting(real, 1f), SequenceType.RealTime));
            started.Add(mgr.StartSequence(Counting(pausable, null), SequenceType.RealTime, true));
            GameObject owner = Make("owner");
            mgr.StartSequence(owner, Counting(owned, null));

            Time.timeScale = 0f;
            PlayerLoop.RunFrames(10, 0.25f);
            Assert.Single(game);
            Assert.Equal(3, real.Count);
            Assert.Single(pausable);

            Time.timeScale = 1f;
            UnityEngine.Object.DestroyImmediate(owner);
            int before = owned.Count;
            PlayerLoop.RunFrames(4, 0.25f);
            Assert.Equal(2, game.Count);
            Assert.Equal(5, pausable.Count);
            Assert.Equal(before, owned.Count);
        }

        IEnumerator WithCleanup(List<string> log)
        {
            CoroutineHelper.RegisterCleanup(() => log.Add("cleanup"));
            log.Add("start");
            yield return WaitTimer.Wait(5f);
            log.Add("end");
        }

        IEnumerator Outer(List<string> log, CoroutineHandle inner)
        {
            yield return inner;
            log.Add("after inner");
        }

        [Fact]
        public void StoppedSequence_RunsItsCleanup_AndReleasesTheOnesWaitingOnIt()
        {
            List<string> log = new List<string>();
            CoroutineHandle inner = UpdateMgr.InstGuaranteed.StartSequence(WithCleanup(log));
            CoroutineHandle outer = UpdateMgr.Inst.StartSequence(Outer(log, inner));
            PlayerLoop.RunFrames(2, 0.1f);
            Assert.Equal(new[] { "start" }, log);

            UpdateMgr.Inst.StopSequence(inner);
            PlayerLoop.RunFrames(1, 0.1f);
            Assert.Equal(new[] { "start", "cleanup", "after inner" }, log);
            Assert.True(inner.IsDone && outer.IsDone);
        }

        [Fact]
        public void Text_TranslatesKnownKeys_AndLeavesOthers()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fwtext" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Text"));
            File.WriteAllText(Path.Combine(folder, "Text", "English.json"), "{\"ok\":\"OK!\",\"xdays\":\"{0} days\"}");
            Resources.Folders.Add(folder);
            try
            {
                Make("text").AddComponent<global::Text>();
                Assert.True(global::Text.Inst.isReady);
                Assert.Equal("OK!", global::Text.Inst["ok"]);
                Assert.Equal("no_such_key", global::Text.Inst.TranslateIfContains("no_such_key"));
                Assert.Equal("1 day", global::Text.Inst.TranslateWithFallback("1day", "1 day"));

                TextField field = Make("field").AddComponent<TextField>();
                field.DrawNonLocalizedText("ok");
                Assert.Equal("OK!", field.currentText);
            }
            finally
            {
                Resources.Folders.Remove(folder);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Activator_ActivatesItsTarget_AndTellsItsListenersWhoSentIt()
        {
            GameObject target = Make("target");
            target.SetActive(false);
            Ixviro.V1_0.Activator activator = Make("activator").AddComponent<Ixviro.V1_0.Activator>();
            activator.target = target;
            Ixviro.V1_0.Dispatcher sender = null;
            activator.onActivateTarget += s => sender = s;

            activator.ActivateTarget(null);

            Assert.True(target.activeSelf);
            Assert.Same(activator, sender);
        }

        [Fact]
        public void DynamicDispatcher_RaisesANamedEvent_ToItsWiredCalls_WithItselfAsSender()
        {
            FrameworkProbe probe = Make("probe").AddComponent<FrameworkProbe>();
            FrameworkScreens screens = Make("screens").AddComponent<FrameworkScreens>();
            Ixviro.V1_0.DynamicDispatcher.DynamicEvent intro = new Ixviro.V1_0.DynamicDispatcher.DynamicEvent();
            intro.name = "Intro";
            intro.callback = Calls(probe, "Sent");
            screens.dynamicEvents = new[] { intro };

            screens.Show("Outro");
            screens.Show("Intro");

            Assert.Equal(new[] { "sent by screens" }, probe.calls);
        }

        [Fact]
        public void EventManagerTyped_DeliversToSubscribers_UntilUnsubscribed()
        {
            List<int> got = new List<int>();
            Action<int> handler = v => got.Add(v);
            EventManagerTyped.Subscribe<Evt, int>(Evt.Ping, handler);
            Assert.Throws<InvalidOperationException>(() => EventManagerTyped.Subscribe<Evt, int>(Evt.Ping, handler));

            EventManagerTyped.Trigger(Evt.Ping, 7);
            EventManagerTyped.Unsubscribe<Evt, int>(Evt.Ping, handler);
            EventManagerTyped.Trigger(Evt.Ping, 8);

            Assert.Equal(new[] { 7 }, got);
        }

        [Fact]
        public void PrefabInstance_UseType_MakesTheMissingDialog_AndUnloadsIt_ButNotASceneObject()
        {
            GameObject scene = new GameObject("SceneDialog");
            made.Add(scene);
            PrefabInstance.UnloadInstance(scene.AddComponent<FrameworkDialog>());
            PlayerLoop.RunFrames(1);
            Assert.True(scene != null);
            FrameworkDialog.Inst = null;

            bool ready = false;
            PrefabInstance.UseType<FrameworkDialog>(() => FrameworkDialog.Inst, () => ready = true);
            Assert.True(ready);
            Assert.NotNull(FrameworkDialog.Inst);
            made.Add(FrameworkDialog.Inst.gameObject);

            PrefabInstance.UnloadInstance(FrameworkDialog.Inst);
            PlayerLoop.RunFrames(1);
            Assert.True(FrameworkDialog.Inst == null);
        }

        [Fact]
        public void BackButton_AnswersTheLatestScreen_NotWhilePaused_ThenTheOneBelow()
        {
            if (RalteroApplication.Instance == null)
            {
                RalteroApplication.Create(NativePlugin.Instance, new BackTestAppInfo());
            }
            List<string> backs = new List<string>();
            RalteroApplication.HardwareBackPressedHandler map = () => backs.Add("map");
            RalteroApplication.HardwareBackPressedHandler dialog = () => backs.Add("dialog");
            HardwareEventsUtils.RegisterBackBtnEvent("Map", map);
            HardwareEventsUtils.RegisterBackBtnEvent("Dialog", dialog);
            try
            {
                RalteroApplication.Instance.SendHardwareBackEvent();
                HardwareEventsUtils.PauseBackBtn();
                RalteroApplication.Instance.SendHardwareBackEvent();
                HardwareEventsUtils.ResumeBackBtn();
                HardwareEventsUtils.UnregisterBackBtnEvent("Dialog", dialog);
                RalteroApplication.Instance.SendHardwareBackEvent();
                Assert.Equal(new[] { "dialog", "map" }, backs);
            }
            finally
            {
                HardwareEventsUtils.UnregisterBackBtnEvent("Dialog", dialog);
                HardwareEventsUtils.UnregisterBackBtnEvent("Map", map);
            }
        }

        class BackTestAppInfo : IRalteroAppInfo
        {
            public string ProductName { get { return "TriPeaks"; } }
            public string AppPrefixId { get { return "TriPeaksTest"; } }
            public string BoostPrefixId { get { return "TriPeaksTest"; } }
            public Version AppVersion { get { return new Version(1, 0, 0); } }
            public string IosPlatformId { get { return "00000000000"; } }
            public string GameKeyword { get { return "tripeaks"; } }
            public string AppRegKey { get { return "tripeaks"; } }
            public string GuestUserPrefix { get { return "guest"; } }
        }

        [Fact]
        public void PrefabInstance_HeldBack_InstantiatesOnceLetGo_ThenRemovesItself()
        {
            GameObject prefab = Make("prefab");
            prefab.AddComponent<FrameworkProbe>();
            GameObject holder = Make("holder");
            PrefabInstance pi = holder.AddComponent<PrefabInstance>();
            pi.prefab = prefab;
            pi.pauseInstantiate = true;
            Transform made = null;

            pi.Instantiate(t => made = t);
            PlayerLoop.RunFrames(3);
            Assert.Null(made);
            Assert.False(pi.activeAsyncLoad.IsDone);

            pi.pauseInstantiate = false;
            PlayerLoop.RunFrames(1);
            Assert.NotNull(made);
            Assert.Same(holder.transform, made.parent);
            Assert.NotNull(made.GetComponent<FrameworkProbe>());
            Assert.True(holder.GetComponent<PrefabInstance>() == null);
        }

        [Fact]
        public void ReflectionUtil_Eval_RunsTheConfiguredCode()
        {
            Assert.True(ReflectionUtil.Eval<bool>("Game.Tests.FrameworkEvalTarget.Eligible(\"lvl\", 5)"));
            Assert.Equal("lvl5", FrameworkEvalTarget.last);
            Assert.True(ReflectionUtil.Eval<bool>("!Game.Tests.FrameworkEvalTarget.Eligible(\"lvl\", 2)"));
        }
    }
}
