using System;
using Ixviro.V1_1;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game environment: named sets of labels (platform, user, cohorts …) and the label expressions checked against them.
    public class GameEnvironmentTests
    {
        [Fact]
        public void ExpressionsOfLabelsAreCheckedWithNotAndOrAndParentheses_ALabelIsAlsoKnownByItsWords()
        {
            bool existed = UnityEngine.Object.FindObjectOfType<GameEnvironment>() != null;
            GameEnvironment env = GameEnvironment.Inst;
            const string key = "tests";
            try
            {
                env.AddEnvironmentDescriptor("ios", key);
                env.AddEnvironmentDescriptor("tablet", key);
                env.AddEnvironmentDescriptor("cohort_b", key);
                int changes = 0;
                env.AddChangeCallback(() => changes++, key);

                Assert.True(env.CheckAreInEnvironment("IOS", key));
                Assert.False(env.CheckAreInEnvironment("android", key));
                Assert.True(env.CheckAreInEnvironment("!android", key));
                Assert.False(env.CheckAreInEnvironment("!ios", key));
                Assert.True(env.CheckAreInEnvironment("ios tablet", key));          // a space, & , ; all mean and
                Assert.True(env.CheckAreInEnvironment("ios&tablet", key));
                Assert.False(env.CheckAreInEnvironment("ios,phone", key));
                Assert.True(env.CheckAreInEnvironment("phone|tablet", key));
                Assert.False(env.CheckAreInEnvironment("phone|android", key));
                Assert.True(env.CheckAreInEnvironment("(android|tablet) & ios", key));
                Assert.False(env.CheckAreInEnvironment("(android|phone) & ios", key));
                Assert.True(env.CheckAreInEnvironment("!android & (phone|tablet)", key));
                // a label made of words is known whole, by its first word and with spaces for its separators
                Assert.True(env.CheckAreInEnvironment("cohort", key));
                Assert.True(env.CheckAreInEnvironment("cohort b", key));
                Assert.True(env.CheckAreInEnvironment("cohort_b", env.globalKey));   // every set's labels are also global

                env.RemoveEnvironmentDescriptor("tablet", key);
                Assert.False(env.CheckAreInEnvironment("tablet", key));
                Assert.Equal(1, changes);
                env.ClearEnvironmentDescriptor(key);
                Assert.False(env.CheckAreInEnvironment("ios", key));
                Assert.False(env.CheckAreInEnvironment("cohort_b", env.globalKey));
                Assert.True(changes > 1);
            }
            finally
            {
                env.environments.Remove(key);
                if (!existed)
                {
                    UnityEngine.Object.DestroyImmediate(env.gameObject);
                    GameEnvironment.StaticCleanup();
                }
            }
        }
    }
}
