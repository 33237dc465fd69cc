using Raltero.Network;
using Xunit;

namespace Game.Tests
{
    // The MiniJSON stand-in as the proxy client reads the server's answers with it.
    public class SdkTests
    {
        [Fact]
        public void AProxyErrorAnswerGivesItsCodeAndAnUnreadableAnswerFailsAsInvalid()
        {
            var notFound = new ProxyClientResponse("{\"error\":\"socialLinkNotFound\",\"errorCode\":404}");
            Assert.IsType<SocialLinkNotFoundException>(notFound.Error);
            Assert.Equal(404, notFound.Error.ErrorCode);

            var unreadable = new ProxyClientResponse("{\"result\": [1,");
            Assert.True(unreadable.Failed);
            Assert.Equal((int)ProxyClientException.ProxyClientErrorCode.InvalidResponse, unreadable.Error.ErrorCode);
        }
    }
}
