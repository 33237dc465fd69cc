using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Game.Tests
{
    // Signed server JSON (Signature): read only when the RSA-SHA1 signature matches, else the caller's fallback value.
    public class SignatureTests
    {
        static string Sign(RSA key, string text)
        {
            return Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
        }

        [Fact]
        public void SignedJsonIsReadAndTamperedOrUnsignedJsonGivesTheFallback()
        {
            using (RSA key = RSA.Create(1024))
            {
                string publicKey = key.ToXmlString(false);
                string json = "{\"coins\":500,\"offer\":\"starter\"}";
                string signature = Sign(key, json);
                var fallback = new Dictionary<string, object>();

                Dictionary<string, object> read = Signature.Verify(json, signature, fallback, publicKey);
                Assert.Equal(500L, read["coins"]);
                Assert.Equal("starter", read["offer"]);

                Assert.Same(fallback, Signature.Verify(json.Replace("500", "900"), signature, fallback, publicKey));
                Assert.Same(fallback, Signature.Verify(json, "", fallback, publicKey));
                Assert.Same(fallback, Signature.Verify("not json", signature, fallback, publicKey));
                Assert.Equal(-1, Signature.Verify(json, signature, -1, publicKey));    // signed, but not of the type asked

                // the server time: signed with the game's server key, so one signed by anyone else is refused
                string forged = "{\"time\":\"1700000000.5\",\"signature\":\"" + Sign(key, "1700000000.5") + "\"}";
                Assert.Equal(0.0, Signature.LegacyVerify(forged, 0.0, "signature", "time"));
                Assert.Equal(0.0, Signature.LegacyVerify("[1700000000]", 0.0, "signature", "time"));
            }
        }
    }
}
