using System.Collections.Generic;
using Ixviro.V1_1;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SwitchProbe : MonoBehaviour
    {
        public int coins;
        public List<string> calls = new List<string>();

        public bool IsRich()
        {
            return coins >= 1000;
        }

        public void Rich() { calls.Add("rich"); }
        public void Some() { calls.Add("some"); }
        public void None() { calls.Add("none"); }
    }

    // A scene-wired switch: reads a member of a component by name and runs the event of the first condition that holds.
    public class EventValueSwitchTests
    {
        static EventCallback Call(SwitchProbe probe, string method)
        {
            SerializedCall call = new SerializedCall();
            call.target = new ObjectByPath();
            call.target.obj = probe;
            call.methodName = method;
            call.args = new SerializablePrimitive[0];
            EventCallback cb = new EventCallback();
            cb.Add(call);
            return cb;
        }

        [Fact]
        public void TheFirstConditionThatHoldsRuns_NumbersCompareAsNumbers_ElseTheElseEvent()
        {
            GameObject go = new GameObject("switch");
            try
            {
                SwitchProbe probe = go.AddComponent<SwitchProbe>();
                EventValueSwitch byField = go.AddComponent<EventValueSwitch>();
                byField.component = probe;
                byField.attributeName = "coins";
                byField.ifs = new[]
                {
                    new EventValueSwitch.Condition { compareOperator = ">=", compareValue = "1000", trueEvent = Call(probe, "Rich") },
                    new EventValueSwitch.Condition { compareOperator = "!=", compareValue = "0", trueEvent = Call(probe, "Some") },
                };
                byField.elseEvent = Call(probe, "None");
                EventValueSwitch byMethod = go.AddComponent<EventValueSwitch>();
                byMethod.component = probe;
                byMethod.attributeName = "IsRich()";
                byMethod.ifs = new[] { new EventValueSwitch.Condition { compareValue = "", trueEvent = Call(probe, "Rich") } };
                byMethod.elseEvent = Call(probe, "None");

                probe.coins = 0;
                byField.Signal();
                probe.coins = 200;      // "200" >= "1000" as text, not as numbers
                byField.Signal();
                probe.coins = 5000;
                byField.Signal();
                byMethod.Signal();
                probe.coins = 10;
                byMethod.Signal();

                Assert.Equal(new[] { "none", "some", "rich", "rich", "none" }, probe.calls);
            }
            finally
            {
                Object.DestroyImmediate(go);
            }
        }
    }
}
