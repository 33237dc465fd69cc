using Raltero.Utils;

namespace Raltero.Api
{
    /// <summary>
    /// This class builds an event containing details of the current user configured spin parameters.
    /// It is sortable via <see cref="AnalyticEvent.IsEventType(AnalyticEventType)"/> with <see cref="GameEventTypes.UserSpinConfig"/> as the target class.
    /// </summary>
    public class UserSpinConfigurationAnalytic : GameAnalytic
    {
        /// <summary>
        /// Constructs a UserSpinConfigurationAnalytic instance.
        /// </summary>
        /// <param name="gameId">The active gameId.</param>
        /// <param name="activePaylines">The number of active paylines</param>
        /// <param name="maxPaylines">The number of max paylines</param>
        /// <param name="betPerLine">The bet per payline.</param>
        /// <param name="maxBetPerLine">The max bet per payline.</param>
        /// <param name="userTokenBalance">The user's token balance.</param>
        public UserSpinConfigurationAnalytic(
            string gameId,
            int activePaylines,
            int maxPaylines,
            long betPerLine,
            long maxBetPerLine,
            long userTokenBalance)
            : base(gameId, GameEventTypes.UserSpinConfig, AnalyticEventVerb.Start)
        {
            Validation.CheckPositive(activePaylines, "activePaylines");
            Validation.CheckPositive(maxPaylines, "maxPaylines");
            Validation.CheckPositive(betPerLine, "betPerLine");
            Validation.CheckPositive(maxBetPerLine, "maxBetPerLine");
            Validation.CheckNotNegative(userTokenBalance, "userTokenBalance");
            ActivePaylines = activePaylines;
            PaylineRatio = (float)activePaylines / maxPaylines;
            BetPerLine = betPerLine;
            BetPerLineRatio = (float)BetPerLine / maxBetPerLine;

            TotalBet = ActivePaylines * BetPerLine;
            if (userTokenBalance > 0)
                UserBetRatio = TotalBet / (float)userTokenBalance;
            else UserBetRatio = float.PositiveInfinity;
        }

        /// <summary>
        /// The number of active paylines being bet.
        /// </summary>
        public int ActivePaylines
        {
            get { return GetData<int>("activePaylines", 1); }
            private set { this["activePaylines"] = (int)value; }
        }

        /// <summary>
        /// The ratio of active paylines to max paylines: [1,MaxPaylines]/MaxPaylines
        /// </summary>
        public float PaylineRatio
        {
            get { return GetData<float>("paylineRatio", 1); }
            private set { this["paylineRatio"] = (float)value; }
        }

        /// <summary>
        /// The total amount in tokens being bet per spin.
        /// </summary>
        public long TotalBet
        {
            get { return GetData<long>("totalBet", 0); }
            private set { this["totalBet"] = (long)value; }
        }

        /// <summary>
        /// The amount in tokens bet on each individual payline.
        /// </summary>
        public long BetPerLine
        {
            get { return GetData<long>("betPerLine", 1); }
            private set { this["betPerLine"] = (long)value; }
        }

        /// <summary>
        /// The ratio of tokens bet per line to max bet per line.
        /// </summary>
        public float BetPerLineRatio
        {
            get { return GetData<float>("betPerLineRatio", 1); }
            private set { this["betPerLineRatio"] = (float)value; }
        }

        /// <summary>
        /// The ratio of the current total spin bet to the total tokens in the user's account.
        /// </summary>
        public float UserBetRatio
        {
            get { return GetData<float>("userBetRatio", 1); }
            private set { this["userBetRatio"] = (float)value; }
        }
    }
}
