using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Collections;
using Raltero.Utils.Diagnostics;
using Raltero.Utils.Events;
using Raltero.Utils.Json;
using Xunit;

namespace Game.Tests
{
    public class UtilsCoreTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "utils-core-" + Guid.NewGuid().ToString("N"));

        public UtilsCoreTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        class Login : IJsonSerialization
        {
            public Dictionary<string, object> Serialize() { return new Dictionary<string, object> { { "Username", "ann" } }; }
            public void Deserialize(Dictionary<string, object> values) { }
        }

        [Fact]
        public void CachedSettingsSurviveARestart()
        {
            string path = Path.Combine(folder, "user", "user.settings");
            var settings = new CachedSettings(path) { AutoCommit = true };
            var changes = new List<ItemChangeEventArgs<string, object>>();
            settings.SettingChanged += (s, e) => changes.Add(e);
            settings["AudioState"] = false;
            settings["Logins"] = 3;
            settings["Logins"] = 4;
            settings["LastRated"] = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            settings["Snooze"] = TimeSpan.FromDays(3);
            settings["LastLogin"] = new Login();
            settings["Gone"] = "x";
            Assert.True(settings.Remove("Gone"));
            Assert.False(settings.Remove("Gone"));

            var reloaded = new CachedSettings(path);
            object login;

            Assert.Equal(8, changes.Count);           // 7 sets and one removal
            Assert.False(reloaded.GetProperty("AudioState", true));
            Assert.Equal(4, reloaded.GetPropertyAsInt32("Logins", 0));
            Assert.Equal("4", reloaded.GetProperty<string>("Logins", null));
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), reloaded.GetPropertyAsDateTime("LastRated"));
            Assert.Equal(TimeSpan.FromDays(3), reloaded.GetPropertyAsTimeSpan("Snooze", TimeSpan.Zero));
            Assert.True(reloaded.TryGetProperty("LastLogin", out login));
            Assert.Equal("ann", ((Dictionary<string, object>)login)["Username"]);
            Assert.False(reloaded.ContainsKey("Gone"));
            Assert.Null(reloaded.GetPropertyAsInt64("Absent"));
            Assert.Equal(1.5f, reloaded.GetPropertyAsFloat("Absent", 1.5f));
        }

        [Fact]
        public void ChainCallsItsOwnHandlerFirstAndResultRethrowsAFailure()
        {
            var calls = new List<string>();
            AsyncCallResult passed = null;
            var chain = new AsyncResultHandlerChain(r => { calls.Add("client"); passed = r; }, r => calls.Add("own"));
            var failure = new AsyncCallResult(new TimeoutException("slow"));

            chain.CallbackProxy(failure);
            AsyncCallResult<int> typed = new AsyncCallResult<int>(7);
            int value = typed;

            Assert.Equal(new[] { "own", "client" }, calls);
            Assert.Same(failure, passed);
            Assert.False(failure.HasResult);
            Assert.Throws<TimeoutException>(() => failure.GetResult<string>());
            Assert.Equal(7, value);
            Assert.True(AsyncCallResult<bool>.True.Result);
            Assert.Throws<TimeoutException>(() => new AsyncCallResult<int>(new TimeoutException()).Result);
        }

        class Verb : NamedAuditItem
        {
            public Verb(string name) : base(name) { }
        }

        class Audited
        {
            private AuditHelper auditHelper;
            public void Work() { auditHelper.Audit(new Verb("Coroutine"), new Verb("Start"), "run {0}", 1); }
        }

        [Fact]
        public void AuditsReachTheAuditLogThroughAHandedOnHelper()
        {
            var audits = new List<AuditEventArgs>();
            var source = new object();
            var target = new Audited();
            EventHandler<AuditEventArgs> handler = (s, e) => { if (s == source) audits.Add(e); };
            AuditLog.Audits += handler;
            try
            {
                var helper = new AuditHelper(source);
                helper.SetAuditHelper(target);
                target.Work();
                helper.AuditError("Download", "Failed", new IOException("disk"), "for {0}: {1}", "url", "disk");
                helper.Audit(AuditSeverity.Warn, "Purchase", new Verb("Success"), "{\"json\":1}");
            }
            finally
            {
                AuditLog.Audits -= handler;
            }

            Assert.Equal(3, audits.Count);
            Assert.Equal("Coroutine", audits[0].Action);
            Assert.Equal("run 1", audits[0].Details);
            Assert.Equal(AuditSeverity.Error, audits[1].Severity);
            Assert.Equal("for url: disk", audits[1].Details);
            Assert.IsType<IOException>(audits[1].Exception);
            Assert.Equal(AuditSeverity.Warning, audits[2].Severity);
            Assert.Equal("{\"json\":1}", audits[2].Details);   // no arguments: taken as is
            Assert.True(new Verb("Start") == new Verb("Start"));
            Assert.Equal("Start", (string)new Verb("Start"));
        }

        [Fact]
        public void CryptoUtilitySignsAndEncryptsAsTheServerChecks()
        {
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=platform", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
                CryptoUtility.Certificate = null;
                Assert.Throws<InvalidOperationException>(() => CryptoUtility.EncryptWithCertificate("secret"));
                CryptoUtility.Certificate = new X509Certificate2(certificate.Export(X509ContentType.Cert));
                try
                {
                    string encrypted = CryptoUtility.EncryptWithCertificate("secret");

                    Assert.Equal("secret", Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(encrypted), RSAEncryptionPadding.Pkcs1)));
                }
                finally
                {
                    CryptoUtility.Certificate = null;
                }
            }

            // RFC 4231 test case 2 and the MD5 of "abc" (RFC 1321)
            Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843", CryptoUtility.HMACUsingSHA256("Jefe", "what do ya want for nothing?", false));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CryptoUtility.ComputeMd5HashString("abc"));
            string file = Path.Combine(folder, "abc.txt");
            File.WriteAllText(file, "abc");
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CryptoUtility.ComputeMd5HashStringOfFile(file));
        }

        [Fact]
        public void StatsCollectorKeepsMinMaxMeanAndDeviation()
        {
            IStatsCollector stats = new StatsCollector("FPS");
            foreach (var sample in new double[] { 2, 4, 4, 4, 5, 5, 7, 9 })
            {
                stats.Add(sample);
            }

            Assert.Equal(2, stats.Min);
            Assert.Equal(9, stats.Max);
            Assert.Equal(5, stats.Mean);
            Assert.Equal(Math.Sqrt(32.0 / 7), stats.StandardDeviation, 10);
            stats.Clear();
            stats.Add(-1);
            Assert.Equal(-1, stats.Max);
            Assert.Equal(0, stats.StandardDeviation);
        }

        delegate void ScoreHandler(int score);

        [Fact]
        public void FireEventToleratesNoListenersAndPassesListenerErrorsOn()
        {
            EventHandler none = null;
            EventHandler<ValueChangedEventArgs<int>> typed = null;
            var scores = new List<int>();
            ScoreHandler loose = s => scores.Add(s);
            Delegate failing = (ScoreHandler)(s => { throw new InvalidOperationException("listener"); });

            none.FireEvent(this, EventArgs.Empty);
            typed.FireEvent(this, new ValueChangedEventArgs<int>(1));
            typed += (s, e) => scores.Add(e.Value);
            typed.FireEvent(this, (EventArgs)new ValueChangedEventArgs<int>(2));
            EventHelpers.FireEvent(loose, 3);

            Assert.Equal(new[] { 2, 3 }, scores);
            Assert.Throws<InvalidOperationException>(() => EventHelpers.FireEvent(failing, 4));
        }
    }
}
