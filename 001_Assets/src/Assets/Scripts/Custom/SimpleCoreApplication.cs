/*
 * Keeps a token wallet in memory for ICoreApplication. The balance starts at 10000 by default,
 * wagers subtract from it and winnings add to it. Every change in value goes through the private
 * TokenBalance setter, which notifies the TokenBalanceChanged listeners. A new TokenBalanceChanged
 * subscriber is told the current balance at once. UserCanWager opens the token bundle purchase
 * flow when the balance is short. The handlers for GameActivating, GameDeactivating and
 * ShowHelpScreen are stored here, but only ShowHelpScreen is raised in this class.
 */
using System;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Events;

namespace ContainerScripts
{
    public class SimpleCoreApplication : ICoreApplication
    {
        #region Private Members

        /// <summary>
        /// Change this only through TokenBalance, so that listeners are notified.
        /// </summary>
        private long tokenBalance;
        private EventHandler<ValueChangedEventArgs<long>> tokenBalanceChangedListeners;
        private EventHandler<EventArgs> helpListeners;
        #endregion

        public SimpleCoreApplication()
            : this(10000)
        {
        }

        public SimpleCoreApplication(long initialTokenBalance)
        {
            Validation.CheckNotNegative(initialTokenBalance, "initialTokenBalance");
            // The field starts at 0, so an initial balance of 0 raises no change. Any other value
            // raises one, though no listener can be attached yet.
            TokenBalance = initialTokenBalance;

			// in non stand alone flow. This is always true
			IsDebug = true;
        }

        #region Events

        public event EventHandler<ValueChangedEventArgs<long>> TokenBalanceChanged
        {
            add
            {
                tokenBalanceChangedListeners += value;
                // Only the new subscriber gets this replay of the current balance; the other
                // listeners are not called.
                value(this, new ValueChangedEventArgs<long>(this.TokenBalance));
            }
            remove { tokenBalanceChangedListeners -= value; }
        }

        public event EventHandler<EventArgs> ShowHelpScreen
        {
            add { helpListeners += value; }
            remove { helpListeners -= value; }
        }

        private event EventHandler<ValueChangedEventArgs<string>> gameActivatingListeners;
        public event EventHandler<ValueChangedEventArgs<string>> GameActivating
        {
            add
            {
                // These two events lock on this instance around add and remove; the other events
                // do not lock.
                lock (this) { gameActivatingListeners += value; }
            }
            remove
            {
                lock (this) { gameActivatingListeners -= value; }
            }
        }

        private event EventHandler<ValueChangedEventArgs<string>> gameDeactivatingListeners;
        public event EventHandler<ValueChangedEventArgs<string>> GameDeactivating
        {
            add
            {
                lock (this) { gameDeactivatingListeners += value; }
            }
            remove
            {
                lock (this) { gameDeactivatingListeners -= value; }
            }
        }

        #endregion

        #region Active Properties

        private long TokenBalance
        {
            get { return tokenBalance; }
            set
            {
                // A change of 0, such as a wager or win of 0, raises no event.
                if (tokenBalance != value)
                {
                    tokenBalance = value;
                    SendTokenBalanceChanged(tokenBalance);
                }
            }
        }

        private void SendTokenBalanceChanged(long tokenBalance)
        {
            if (tokenBalanceChangedListeners != null)
            {
                EventHelpers.FireEvent(tokenBalanceChangedListeners, this,
                                       new ValueChangedEventArgs<long>(tokenBalance));
            }
        }

        #endregion

        #region API Methods

        public long GetTokenBalance()
        {
            return TokenBalance;
        }

        public void AdjustForWager(long wagerAmount)
        {
            Validation.CheckNotNegative(wagerAmount, "wagerAmount");

            // check for wager amount over current token balance
            if (wagerAmount > this.TokenBalance)
            {
                throw new InsufficientFundsException(wagerAmount);
            }

            TokenBalance -= wagerAmount;
        }

        public void AdjustForWinnings(long winAmount)
        {
            AdjustForWinnings(winAmount, null);
        }

        /// <summary>
        /// gameId is accepted but not used.
        /// </summary>
        public void AdjustForWinnings(long winAmount, string gameId)
        {
            Validation.CheckNotNegative(winAmount, "winAmount");

            TokenBalance += winAmount;
        }

        public bool UserCanWager(long amount)
        {
            Validation.CheckPositive(amount, "amount");
            try
            {
                // When the balance is short, the purchase prompt opens. The return value still
                // reads the balance after the prompt, so it is false unless the balance rose
                // during the call.
                if (this.TokenBalance < amount)
                    RalteroApplication.Instance.ShowPurchaseTokenBundle(amount, "LowTokensCheck");
            }
            catch (Exception e)
            {
                // If opening the prompt throws, an error is shown and the wager is refused.
                RalteroApplication.Instance.GetRequiredService<IMessageService>().ShowError("Unable to Wager", e);
                return false;
            }

            return TokenBalance >= amount;
        }

		/// <summary>
		/// The constructor sets this to true.
		/// </summary>
		public bool IsDebug { get; set; }

        public void ShowHelp()
        {
            EventHelpers.FireEvent(helpListeners, this, EventArgs.Empty);
        }

        #endregion
    }
}
