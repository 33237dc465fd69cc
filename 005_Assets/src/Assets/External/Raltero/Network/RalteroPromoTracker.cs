using System.Collections;
using System.Collections.Generic;

using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network {
    /// <summary>
    /// Provides an implementation of IRalteroPromoTracker.
    /// </summary>
    public class RalteroPromoTracker : IRalteroPromoTracker {
        private const string TitleKey = "header_msg";
        private const string OodlesBalanceKey = "oodles_balance";
        private const string PromotionsKey = "promotions";

        private IList<RalteroPromoTrackerItem> items;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name='promoTrackerData'>
        /// Dictionary representing Promo Tracker data.
        /// </param>
        public RalteroPromoTracker(Dictionary<string, object> promoTrackerData) {
            Validation.CheckNotNull(promoTrackerData, "promoTrackerData");

            items = new List<RalteroPromoTrackerItem>();

            Title = promoTrackerData[TitleKey] as string;
            OodlesBalance = (long)promoTrackerData[OodlesBalanceKey];

            IList<object> promotions = promoTrackerData[PromotionsKey] as IList<object>;
            foreach (Dictionary<string, object> item in promotions) {
                items.Add(new RalteroPromoTrackerItem(item));
            }
        }

        public IEnumerator<RalteroPromoTrackerItem> GetEnumerator() {
            return items.GetEnumerator();
        }
        
        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Gets the title to display for the Promo Tracker.
        /// </summary>
        /// <returns>
        /// The title to display for the Promo Tracker.
        /// </returns>
        /// <value>
        /// The title to display for the Promo Tracker.
        /// </value>
        public string Title { get; private set; }

        /// <summary>
        /// Gets the player's current Oodles balance.
        /// </summary>
        /// <returns>
        /// The player's current Oodles balance.
        /// </returns>
        /// <value>
        /// The player's current Oodles balance.
        /// </value>
        public long OodlesBalance { get; private set; }
    }
}
