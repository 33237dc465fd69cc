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

        [Fact]
        public void APostedChatMessageComesBackDecodedIntoItsModels()
        {
            ChatMessageModel posted = null;
            GAENetworkError postError = new GAENetworkError();
            ChatNetwork.Inst.PostMessage("u1", null, "pic", "Ann", "club1", "tmp1", "hello", (m, e) => { posted = m; postError = e; });
            CoreRig.AssertRunsUntil(() => posted != null || postError == null);

            Assert.Null(postError);
            Assert.Equal("hello", posted.content);
            Assert.False(string.IsNullOrEmpty(posted.messageId));

            ChatMessagesPagingModel page = null;
            ChatNetwork.Inst.GetMessages("club1", "u1", (m, e) => page = m);
            CoreRig.AssertRunsUntil(() => page != null);
            Assert.Equal(new[] { posted.messageId }, Array.ConvertAll(page.messages, m => m.messageId));
            Assert.Single(GameServer.Posted("messages", "u1"));
        }

        [Fact]
        public void ARefusedRequestAndAnUnreachableServerReachTheHandlerAsErrors()
        {
            GAENetworkError refused = null;
            ChatNetwork.Inst.Request<GAEMetaDataModel>("clubs/member?userId=u1", null, (m, e) => refused = e);
            CoreRig.AssertRunsUntil(() => refused != null);
            Assert.Equal(GAENetworkError.NOT_FOUND, refused.code);

            GameServer.Stop();
            GAENetworkError unreachable = null;
            ChatNetwork.Inst.PostMessage("u1", null, "pic", "Ann", "club1", "tmp2", "lost", (m, e) => unreachable = e);
            CoreRig.AssertRunsUntil(() => unreachable != null);
            Assert.Equal(GAENetworkError.NO_INTERNET, unreachable.code);
        }
    }
}
