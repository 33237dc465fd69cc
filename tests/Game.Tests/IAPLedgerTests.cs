using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The player's purchase ledger (TripeaksIAPSyncNamespace): a store transaction is credited once and kept on the device.
    public class IAPLedgerTests : IDisposable
    {
        public IAPLedgerTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable(GAENetwork.ServerUrlSetting, GameServer.Start());
            PlayerData.ClearCache();
            PlayerData.GetPlayerData().userId = "player-1";
        }

        public void Dispose()
        {
            GameServer.Stop();
        }

        [Fact]
        public void ATransactionIsCreditedOnceEvenAfterARestartAndOneWithoutIdNever()
        {
            string transactionId = "gpa." + Guid.NewGuid().ToString("N");
            TripeaksIAPSyncNamespace ledger = TripeaksIAPSyncNamespace.Inst;

            Assert.True(ledger.AddTransaction(transactionId, "tripeaks_coins_1", 499, 10000));
            Assert.False(ledger.AddTransaction(transactionId, "tripeaks_coins_1", 499, 10000));
            Assert.False(ledger.AddTransaction("", "tripeaks_coins_1", 499, 10000));

            TripeaksIAPSyncNamespace stored = null;
            GamePrefs.Load(ref stored);
            stored.PostDeserialization();
            Assert.NotSame(ledger, stored);
            Assert.False(stored.IsValidNewTransactionId(transactionId));
            Assert.True(stored.IsValidNewTransactionId("gpa." + Guid.NewGuid().ToString("N")));
        }
    }
}
