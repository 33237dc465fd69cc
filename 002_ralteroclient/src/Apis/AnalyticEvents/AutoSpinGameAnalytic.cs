using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Api
{
    public class AutoSpinGameAnalytic : GameAnalytic
    {
        public AutoSpinGameAnalytic(string gameId, int count) : base(gameId, GameEventTypes.AutoSpin, count > 0 ? AnalyticEventVerb.Start : (count == 0 ? AnalyticEventVerb.Complete : AnalyticEventVerb.Cancel))
        {
            // only a positive count is added to the event data.
            if (count > 0)
            {
                AutoSpinCount = count;
            }
        }

        /// <summary>
        /// Returns the number of auto spins
        /// </summary>
        public int AutoSpinCount
        {
            get { return this.GetData<int>("autoSpinCount", 0); }
            private set { this["autoSpinCount"] = value; }
        }
    }
}
