using System;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NetGameServerTests : IDisposable
    {
        public NetGameServerTests()
        {
            Environment.SetEnvironmentVariable(GAENetwork.ServerUrlSetting, GameServer.Start());
        }

        public void Dispose()
        {
            GameServer.Stop();
        }

        static void RunUntil(Func<bool> done)
        {
            for (int i = 0; i < 2000 && !done(); i++)
            {
                PlayerLoop.RunFrames(1, 0.02f);
                Thread.Sleep(2);
            }
            Assert.True(done());
        }

        [Fact]
        public void APostedChatMessageComesBackDecodedIntoItsModels()
        {
            ChatMessageModel posted = null;
            GAENetworkError postError = new GAENetworkError();
            ChatNetwork.Inst.PostMessage("u1", null, "pic", "Ann", "club1", "tmp1", "hello", (m, e) => { posted = m; postError = e; });
            RunUntil(() => posted != null || postError == null);

            Assert.Null(postError);
            Assert.Equal("hello", posted.content);
            Assert.False(string.IsNullOrEmpty(posted.messageId));

            ChatMessagesPagingModel page = null;
            ChatNetwork.Inst.GetMessages("club1", "u1", (m, e) => page = m);
            RunUntil(() => page != null);
            Assert.Equal(new[] { posted.messageId }, Array.ConvertAll(page.messages, m => m.messageId));
            Assert.Single(GameServer.Posted("messages", "u1"));
        }

        [Fact]
        public void ARefusedRequestAndAnUnreachableServerReachTheHandlerAsErrors()
        {
            GAENetworkError refused = null;
            ChatNetwork.Inst.Request<GAEMetaDataModel>("clubs/member?userId=u1", null, (m, e) => refused = e);
            RunUntil(() => refused != null);
            Assert.Equal(GAENetworkError.NOT_FOUND, refused.code);

            GameServer.Stop();
            GAENetworkError unreachable = null;
            ChatNetwork.Inst.PostMessage("u1", null, "pic", "Ann", "club1", "tmp2", "lost", (m, e) => unreachable = e);
            RunUntil(() => unreachable != null);
            Assert.Equal(GAENetworkError.NO_INTERNET, unreachable.code);
        }
    }
}
