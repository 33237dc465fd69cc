using System;
using System.Collections.Generic;
using Ixviro.V1_1;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The target of the designer-wired calls below.
    public class IxviroEventProbe : MonoBehaviour
    {
        public List<string> notes = new List<string>();

        public void Note(string what)
        {
            notes.Add(what);
        }

        public void NoteFrom(Ixviro.V1_0.Dispatcher sender, string what)
        {
            notes.Add(what + " from " + sender.name);
        }
    }

    // The Ixviro V1.1 event system: states with their transitions, junctions, heartbeats, lifecycle hooks, self-destruct, and calls built from code.
    public class IxviroEventTests : IDisposable
    {
        readonly List<GameObject> made = new List<GameObject>();

        public IxviroEventTests()
        {
            Assert.NotNull(UpdateMgr.InstGuaranteed);
        }

        public void Dispose()
        {
            foreach (GameObject go in made)
            {
                if (go)
                {
                    UnityEngine.Object.DestroyImmediate(go);
                }
            }
        }

        GameObject Make(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            made.Add(go);
            return go;
        }

        // a call of probe.Note(what), as the inspector stores it
        static EventCallback Notes(IxviroEventProbe probe, params string[] whats)
        {
            EventCallback cb = new EventCallback();
            foreach (string what in whats)
            {
                SerializedCall call = new SerializedCall();
                call.target = new ObjectByPath { obj = probe };
                call.methodName = "Note";
                call.args = new[] { new SerializablePrimitive { type = SerializablePrimitive.Type.String, stringValue = what } };
                cb.Add(call);
            }
            return cb;
        }

        [Fact]
        public void AStateChangeRunsTheNewStatesEnter_ThenItsTransitionOrTheOneFromAnyState_AndConditionalActionsGoByTheCurrentState()
        {
            GameObject go = Make("states");
            IxviroEventProbe probe = go.AddComponent<IxviroEventProbe>();
            EventStates states = go.AddComponent<EventStates>();
            states.states = new[]
            {
                new EventStates.State { state = "closed", onEnter = Notes(probe, "enter closed") },
                new EventStates.State { state = "open", onEnter = Notes(probe, "enter open") },
                new EventStates.State { state = "gone", onEnter = Notes(probe, "enter gone") },
            };
            states.transitions = new[]
            {
                new EventStates.Transition { fromState = "closed", toState = "open", callback = Notes(probe, "closed->open") },
                new EventStates.Transition { fromState = "open", toState = "", callback = Notes(probe, "open->any") },
            };
            states.conditionalActions = new[]
            {
                new EventStates.ConditionalAction
                {
                    name = "toggle",
                    conditions = new[]
                    {
                        new EventStates.ConditionAndNextState { currentState = "closed", nextState = "open" },
                        new EventStates.ConditionAndNextState { currentState = "open", nextState = "closed" },
                    }
                }
            };
            go.SetActive(true);
            Assert.Equal("closed", states.currentState);

            states.ChangeStateTo("open");
            states.ChangeStateTo("open");
            states.ChangeStateTo("gone");
            Assert.Equal(new[] { "enter open", "closed->open", "enter gone", "open->any" }, probe.notes);

            probe.notes.Clear();
            states.ChangeStateTo("closed");
            states.DoConditionalAction("toggle");
            Assert.Equal("open", states.currentState);
            states.DoConditionalAction("toggle");
            Assert.Equal("closed", states.currentState);
            Assert.Equal(new[] { "enter closed", "enter open", "closed->open", "enter closed", "open->any" }, probe.notes);

            // an action with no condition for the current state, or an unknown one, leaves the state as it is
            states.ChangeStateTo("gone");
            states.DoConditionalAction("toggle");
            states.DoConditionalAction("nothing");
            Assert.Equal("gone", states.currentState);
        }

        [Fact]
        public void JunctionsHeartbeatsLifecycleHooksAndSelfDestruct_RunOnTheirCue()
        {
            GameObject go = Make("events");
            IxviroEventProbe probe = go.AddComponent<IxviroEventProbe>();

            EventJunction junction = go.AddComponent<EventJunction>();
            junction.eventJunctions = new[]
            {
                new EventJunction.Junction { name = "win", callback = Notes(probe, "win") },
                new EventJunction.Junction { name = "lose", callback = Notes(probe, "lose") },
            };
            Heartbeat heartbeat = go.AddComponent<Heartbeat>();
            heartbeat.onHeartbeatCallback = Notes(probe, "beat");
            heartbeat.periodSeconds = 0.25f;
            heartbeat.initialElapsedSeconds = 0.2f;
            go.AddComponent<OnEnableEvent>().onEnableEvent = Notes(probe, "enabled");
            go.AddComponent<OnDisableEvent>().onDisableEvent = Notes(probe, "disabled");
            go.SetActive(true);
            Assert.Equal(new[] { "enabled" }, probe.notes);

            junction.DoJunction("lose");
            junction.DoJunction("draw");
            junction.DoRandomJunction();
            Assert.Equal(3, probe.notes.Count);
            Assert.Equal("lose", probe.notes[1]);
            Assert.Contains(probe.notes[2], new[] { "win", "lose" });

            // the first beat comes early by its head start, then one a period, catching up after a long frame
            probe.notes.Clear();
            PlayerLoop.RunFrames(1, 0.1f);
            Assert.Equal(new[] { "beat" }, probe.notes);
            PlayerLoop.RunFrames(1, 0.15f);
            Assert.Single(probe.notes);
            PlayerLoop.RunFrames(1, 0.32f);
            Assert.Equal(3, probe.notes.Count);
            heartbeat.Disable();
            PlayerLoop.RunFrames(3, 0.3f);
            Assert.Equal(3, probe.notes.Count);

            go.SetActive(false);
            Assert.Equal("disabled", probe.notes[3]);

            // a self-destructing object lives its time, then is gone
            GameObject spark = Make("spark");
            spark.AddComponent<SelfDestruct>().timeToLive = 0.5f;
            spark.SetActive(true);
            PlayerLoop.RunFrames(4, 0.1f);
            Assert.True(spark);
            PlayerLoop.RunFrames(3, 0.1f);
            Assert.False(spark);
        }

        [Fact]
        public void CallsBuiltFromCode_TakeTheirArguments_AndTheSenderWhenOneIsGiven()
        {
            GameObject go = Make("code");
            IxviroEventProbe probe = go.AddComponent<IxviroEventProbe>();
            Ixviro.V1_0.Dispatcher sender = Make("sender").AddComponent<Ixviro.V1_0.Dispatcher>();
            go.SetActive(true);

            SerializedCall plain = (Action<string>)probe.Note;
            plain.args[0].stringValue = "plain";
            SerializedCall withSender = SerializedCall.CreateFromDelegate((Action<Ixviro.V1_0.Dispatcher, string>)probe.NoteFrom, typeof(Ixviro.V1_0.Dispatcher));
            Assert.Single(withSender.args);
            withSender.args[0].stringValue = "sent";

            EventCallback cb = new EventCallback();
            cb.Add(plain);
            cb.Add(withSender);
            cb.Invoke(sender);
            Assert.Equal(new[] { "plain", "sent from sender" }, probe.notes);
        }
    }
}
