using System.Collections.Generic;
using Raltero.Network;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Outside SDK stand-ins that do real work, as the game's own code uses them.
    public class SdkTests
    {
        // MiniJSON, as the proxy client reads the server's answers with it.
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

        // NGUI's colour parsing and encoding, as the rich-text reader checks a [RRGGBB] tag with them.
        [Fact]
        public void AColourTagIsReadWithTheCurrentAlphaAndABadOneIsNoTag()
        {
            var colors = new List<Color> { new Color(1f, 1f, 1f, 0.5f) };
            var format = NGUIToolsEx.RichTextFormat.Regular;

            Assert.Equal(8, NGUIToolsEx.ParseRichText("[ff8000]x", 0, colors, false, ref format));
            Assert.Equal(2, colors.Count);
            Assert.Equal(1f, colors[1].r);
            Assert.Equal(128f / 255f, colors[1].g, 4);
            Assert.Equal(0f, colors[1].b);
            Assert.Equal(0.5f, colors[1].a);

            Assert.Equal(0, NGUIToolsEx.ParseRichText("[ffzz00]x", 0, colors, false, ref format));
            Assert.Equal(2, colors.Count);
        }
    }
}
