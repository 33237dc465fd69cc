/*
 * Gives game code access to the token balance, wagering, help and game lifecycle events by
 * bridging the global RalteroApplication services. The constructor subscribes to service add and
 * remove notifications. When a user service appears, user activation is hooked so that each active
 * user's balance changes are raised again through TokenBalanceChanged. When a game service
 * appears, its state changes are raised again as GameActivating or GameDeactivating. A failed
 * wager or a short balance check opens a token purchase offer keyed by the active game. When the
 * removed service is this instance, both application subscriptions are dropped.
 */
using System;

using UnityEngine;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Events;
using Raltero.Utils.Services;

namespace Raltero.Core
{
    public class CoreApplication : ICoreApplication
    {
        /// <summary>
        /// These delegates back the custom event accessors below; null means no subscribers, which
        /// is why each raise checks for null first.
        /// </summary>
        private EventHandler<ValueChangedEventArgs<long>> tokenBalanceChangedListeners = null;
        private EventHandler<EventArgs> showHelpScreenListeners = null;
        private EventHandler<ValueChangedEventArgs<string>> gameActivatingListeners = null;
        private EventHandler<ValueChangedEventArgs<string>> gameDeactivatingListeners = null;

        public CoreApplication()
        {
            RalteroApplication.Instance.ServiceAdded += HandleServiceAdded;
            RalteroApplication.Instance.ServiceRemoved += HandleServiceRemoved;
        }

        public long GetTokenBalance()
        {
            var activeUser = RalteroApplication.Instance.ActiveUser;

            // With no active user, the balance reads as 0.
            return activeUser != null ? activeUser.TokenBalance : 0;
        }

        /// <summary>
        /// An InsufficientFundsException is caught and turned into a purchase offer, so the caller
        /// gets no exception.
        /// </summary>
        public void AdjustForWager(long amount)
        {
            try
            {
                RalteroApplication.Instance.ActiveUser.AdjustForWager(amount);
            }
            catch (InsufficientFundsException)
            {
                string profileKey = null;
                
                // The profile key is prefixed with the active game's id when there is one, so a
                // game id "g1" gives "g1/LowTokensWager"; otherwise it is plain "LowTokensWager".
                if ((RalteroApplication.Instance.GameService != null) && (RalteroApplication.Instance.GameService.ActiveGame != null))
                    profileKey = string.Format("{0}/{1}", RalteroApplication.Instance.GameService.ActiveGame.GameId, "LowTokensWager");
                else
                    profileKey = "LowTokensWager";

                RalteroApplication.Instance.ShowPurchaseTokenBundle(amount, profileKey);
            }
        }

        public void AdjustForWinnings(long amount)
        {
            RalteroApplication.Instance.ActiveUser.AdjustForWinnings(amount);
        }

		public void AdjustForWinnings (long amount, string gameId)
		{
	        RalteroApplication.Instance.ActiveUser.AdjustForWinnings(amount, gameId);
		}

        /// <summary>
        /// A non-positive amount fails CheckPositive before the try block. A null user gives false.
        /// A short balance shows a purchase offer with the requested amount and then still falls
        /// through to the final comparison. Any exception inside the block also gives false. For
        /// example, a balance of 50 and an amount of 100 opens the "LowTokensCheck" offer and
        /// returns false.
        /// </summary>
        public bool UserCanWager(long amount)
        {
            Validation.CheckPositive(amount, "amount");
            var user = RalteroApplication.Instance.ActiveUser;
            
            try
            {
                if (user == null)
                    return false;

                if (user.TokenBalance < amount)
                {
                    string profileKey = null;

                    if ((RalteroApplication.Instance.GameService != null) && (RalteroApplication.Instance.GameService.ActiveGame != null))
                        profileKey = string.Format("{0}/{1}", RalteroApplication.Instance.GameService.ActiveGame.GameId, "LowTokensCheck");
                    else
                        profileKey = "LowTokensCheck";

                    RalteroApplication.Instance.ShowPurchaseTokenBundle(amount, profileKey);
                }
            }
            catch (Exception)
            {
                return false;
            }

            // The balance is read again here, after any purchase offer has been shown.
            return  (user.TokenBalance >= amount);
        }

        public void ShowHelp()
        {
            if (showHelpScreenListeners != null)
                showHelpScreenListeners.FireEvent(this, EventArgs.Empty);
        }

        public bool IsDebug
        {
            get
            {
                // Unity's Debug.isDebugBuild is true in development builds and in the editor.
                return Debug.isDebugBuild;
            }
        }

        /// <summary>
        /// A new subscriber is called at once with the active user's current balance, with that
        /// user as sender, so it starts with a value before any change occurs; with no active user
        /// it waits for the next change.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<long>> TokenBalanceChanged
        {
            add
            {
                tokenBalanceChangedListeners += value;

                var activeUser = RalteroApplication.Instance.ActiveUser;

                if (activeUser != null)
                    value(activeUser, new ValueChangedEventArgs<long>(activeUser.TokenBalance));
            }

            remove
            {
                tokenBalanceChangedListeners -= value;
            }
        }

        public event EventHandler<EventArgs> ShowHelpScreen
        {
            add
            {
                showHelpScreenListeners += value;
            }

            remove
            {
                showHelpScreenListeners -= value;
            }
        }

        public event EventHandler<ValueChangedEventArgs<string>> GameActivating
        { 
            add 
            {
                gameActivatingListeners += value;
            }
            remove
            {
                gameActivatingListeners -= value;
            }
        }

        public event EventHandler<ValueChangedEventArgs<string>> GameDeactivating
        { 
            add 
            {
                gameDeactivatingListeners += value;
            }
            remove
            {
                gameDeactivatingListeners -= value;
            }
        }

        /// <summary>
        /// Service changes are dispatched by ServiceType; types other than the user and game
        /// services are ignored.
        /// </summary>
        private void HandleServiceAdded(object sender, ServiceChangeEventArgs eventArgs)
        {
            if (eventArgs.ServiceType == typeof(IUserService))
            {
                OnUserServiceAdded(eventArgs.GetService<IUserService>());
            }
            else if (eventArgs.ServiceType == typeof(IGameService))
            {
                OnGameServiceAdded(eventArgs.GetService<IGameService>());
            }
        }

        private void HandleServiceRemoved(object sender, ServiceChangeEventArgs eventArgs)
        {
            // When the removed service is this object, it detaches from both application events.
            // The user and game service hooks are left as they are.
            if (eventArgs.Service == this)
            {
                RalteroApplication.Instance.ServiceAdded -= HandleServiceAdded;
                RalteroApplication.Instance.ServiceRemoved -= HandleServiceRemoved;
            }
            else if (eventArgs.ServiceType == typeof(IUserService))
            {
                OnUserServiceRemoved(eventArgs.GetService<IUserService>());
            }
            else if (eventArgs.ServiceType == typeof(IGameService))
            {
                OnGameServiceRemoved(eventArgs.GetService<IGameService>());
            }
        }

        private void OnUserServiceAdded(IUserService userService)
        {
            userService.UserDeactivating += HandleUserDeactivating;
            userService.UserActivated += HandleUserActivated;
        }

        private void OnUserServiceRemoved(IUserService userService)
        {
            userService.UserDeactivating -= HandleUserDeactivating;
            userService.UserActivated -= HandleUserActivated;
        }

        /// <summary>
        /// Activation subscribes and deactivation unsubscribes, so balance events are taken only
        /// from the user that is currently active.
        /// </summary>
        private void HandleUserActivated(object sender, ValueChangedEventArgs<IUser> e)
        {
            e.Value.TokenBalanceChanged += HandleTokenBalanceChanged;
        }

        private void HandleUserDeactivating(object sender, ValueChangedEventArgs<IUser> e)
        {
            e.Value.TokenBalanceChanged -= HandleTokenBalanceChanged;
        }

        /// <summary>
        /// The original sender, the user, is kept when the event is raised again.
        /// </summary>
        private void HandleTokenBalanceChanged(object sender, ValueChangedEventArgs<long> e)
        {
            if (tokenBalanceChangedListeners != null)
                tokenBalanceChangedListeners.FireEvent(sender, e);
        }

        private void OnGameServiceAdded(IGameService gameService)
        {
            gameService.GameStateChanged += HandleGameStateChanged;
        }

        private void OnGameServiceRemoved(IGameService gameService)
        {
            gameService.GameStateChanged -= HandleGameStateChanged;
        }

        /// <summary>
        /// Only the Activated and Deactivated states are forwarded; any other state is ignored. The
        /// sender passed on becomes this object.
        /// </summary>
        private void HandleGameStateChanged(object sender, GameStateEventArgs e)
        {
            if (e.GameState == GameActivationState.Deactivated)
            {
                HandleGameDeactivating(this, e);
            }
            else if (e.GameState == GameActivationState.Activated)
            {
                HandleGameActivating(this, e);
            }
        }

        /// <summary>
        /// The GameStateEventArgs instance is passed through unchanged to GameDeactivating
        /// subscribers, with this object as sender.
        /// </summary>
        private void HandleGameDeactivating(object sender, GameStateEventArgs e)
        {
            if (gameDeactivatingListeners != null)
                gameDeactivatingListeners.FireEvent(this, e);
        }

        private void HandleGameActivating(object sender, GameStateEventArgs e)
        {
            if (gameActivatingListeners != null)
                gameActivatingListeners.FireEvent(this, e);
        }
    }
}
