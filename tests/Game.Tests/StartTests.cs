using System;
using System.Collections.Generic;
using Ixviro.V1_0;
using Raltero.Api;
using Raltero.Core.Services;
using Raltero.Core.Settings;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The start's job: the first scene's login object logs a guest in on the platform server and hands the
    // scene over to the game (SameLevelGameService raises LoginMain's onLoginDone), as the Player wires it.
    public class StartTests : IDisposable
    {
        readonly List<Type> added = new List<Type>();
        readonly GameObject login = new GameObject("Login");

        public StartTests()
        {
            CoreRig.StartServer();
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(login);
            CoreRig.RunUntil(() => false, 400);     // the guest login's wait (1.5 s, longer after each try) ends while its user is still there
            foreach (var type in added)
            {
                RalteroApplication.Instance.Remove(type);
            }
            foreach (var type in new[] { typeof(IAccountServices), typeof(IRalteroService), typeof(IStoreService), typeof(IBoostPurchaseService) })
            {
                RalteroApplication.Instance.Remove(type);
            }
            PlatformServer.Stop();
        }

        T Add<T>(T service) where T : class
        {
            RalteroApplication.Instance.AddService(typeof(T), service);
            added.Add(typeof(T));
            return service;
        }

        class HubLevel : IHubLevelDescriptorService
        {
            public string sceneAfterLogin { get { return "TriPeaks"; } }
        }

        [Fact]
        public void TheLoginObjectLogsAGuestInAndHandsTheSceneToTheGame()
        {
            Add<IUserService>(new UserService());
            Add<IRalteroSettings>(new RalteroSettings());
            Add<ISceneManager>(new SceneManager());
            Add<ISideloadingService>(new DummySideloadingService());
            var game = Add<IGameService>(new SameLevelGameService()) as SameLevelGameService;
            Add<IHubLevelDescriptorService>(new HubLevel());
            RalteroApplication.Instance.RalteroConfiguration.CdnUrl = RalteroApplication.StreamingAssetsPath;
            UpdateMgr updates = UpdateMgr.InstGuaranteed;
            LoginMain main = login.AddComponent<LoginMain>();
            login.AddComponent<PreLoginEventHandler>();
            int handedOver = 0;
            main.onLoginDone += sender => handedOver++;

            main.CustomStart();

            Assert.True(CoreRig.RunUntil(() => handedOver == 1 && RalteroApplication.Instance.ActiveUser != null));
            IUser user = RalteroApplication.Instance.ActiveUser;
            Assert.True(user.IsGuest);
            Assert.Single(PlatformServer.Posted("accountLogin", user.Username));
            Assert.Equal(GameActivationState.GameActive, game.ActiveGameState);
        }
    }
}
