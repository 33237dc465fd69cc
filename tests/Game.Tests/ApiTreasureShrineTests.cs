using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The Treasure Shrine drop: the medallion replays a recorded fall that ends in the slot the drop is to win.
    public class ApiTreasureShrineTests
    {
        private static PhysicsRecordingData.Track Fall(int slot, float startTime, float x)
        {
            var track = new PhysicsRecordingData.Track { resultIndex = slot, resultKnownTime = startTime + 2f };
            track.keyframes.Add(new PhysicsRecordingData.Keyframe { time = startTime, pos = new Vector3(0f, 5f, 0f) });
            track.keyframes.Add(new PhysicsRecordingData.Keyframe { time = startTime + 1f, pos = new Vector3(x / 2f, 2.5f, 0f) });
            track.keyframes.Add(new PhysicsRecordingData.Keyframe { time = startTime + 2f, pos = new Vector3(x, 0f, 0f) });
            return track;
        }

        [Fact]
        public void ADropReplaysAFallEndingInTheChosenSlotAndReportsThatSlot()
        {
            var data = ScriptableObject.CreateInstance<PhysicsRecordingData>();
            data.simulationDeltaTime = 10f;
            data.tracks = new[] { Fall(0, 0f, -3f), Fall(2, 0f, 3f), Fall(2, 50f, 4f) };

            var ball = new GameObject("Medallion").AddComponent<PhysicsPlayback>();
            ball.data = data;
            data.startCycleTime = ball.synchedTime;
            var machine = new GameObject("Winomatic").AddComponent<WinomaticPlayback>();
            machine.ball = ball;
            machine.chances = new[]
            {
                new WinomaticPlayback.Chance { chance = 1f, rewardIndex = 0 },
                new WinomaticPlayback.Chance { chance = 1f, rewardIndex = 2 },
            };
            var hits = new List<int>();
            machine.onResultIndexHit += (slot, time) => hits.Add(slot);
            try
            {
                PhysicsRecordingData.Track played = machine.PlayPredetermined(2);

                Assert.Same(data.tracks[1], played);
                PlayerLoop.RunFrames(150, 0.02f);

                Assert.Equal(new[] { 2 }, hits);
                Assert.Equal(3f, ball.transform.localPosition.x, 3);
            }
            finally
            {
                Object.Destroy(machine.gameObject);
                Object.Destroy(ball.gameObject);
            }
        }
    }
}
