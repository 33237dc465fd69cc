/*
 * Parses a proxy response's result dictionary into a list of token bundles, an optional sale image
 * URL and an optional sale countdown, then exposes the bundles for enumeration. Parsing happens
 * entirely in the constructor. The countdown is anchored to the local clock at parse time and
 * recomputed on each read of TokenSaleSecondsRemaining. Equality compares two offer sets by
 * product ID only, ignoring order and other bundle data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    using TokenBundle = Raltero.Api.TokenBundle;

    public class TokenBundleOffers : IEnumerable<TokenBundle>, IEquatable<ITokenBundleOffers>, ITokenBundleOffers
    {
        #region Private Members and Constants

        private const string ResponseResultKey = "result";
        private const string ResultTokenOffersKey = "tokenOffers";
        private const string ResultTokenSaleUrlKey = "tokenSaleUrl";
        private const string TokenSaleSecondsRemainingKey = "tokenSaleSecondsRemaining";

        private List<TokenBundle> bundles;

        #endregion

        /// <summary>
        /// Validation checks pcr for null before anything else is done; all state comes from
        /// pcr.Response.
        /// </summary>
        public TokenBundleOffers(ProxyClientResponse pcr)
        {
            Validation.CheckNotNull(pcr, "pcr");
            CreateFromResponse(pcr.Response);
        }

        private void CreateFromResponse(Dictionary<string, object> response)
        {
            // A missing "result" key throws KeyNotFoundException from the indexer, while a value
            // that is not a string-keyed dictionary becomes null and is reported below as
            // ArgumentException.
            Dictionary<string, object> result = response[ResponseResultKey] as Dictionary<string, object>;
            if (result == null)
            {
                throw new ArgumentException("Expecting result information in response");
            }
            // The sale URL is optional; when absent or not a string, SaleImageUrl stays null.
            if (result.ContainsKey(ResultTokenSaleUrlKey))
            {
                SaleImageUrl = result[ResultTokenSaleUrlKey] as string;
            }
            // Unlike the URL, the offers list is required: an absent key throws
            // KeyNotFoundException and a non-list value throws ArgumentException.
            IList<object> offers = result[ResultTokenOffersKey] as IList<object>;
            if (offers == null)
            {
                throw new ArgumentException("Expecting tokenOffers information in response");
            }
            bundles = new List<TokenBundle>();
            // foreach casts each element to a dictionary, so a non-dictionary entry throws
            // InvalidCastException; bundle order follows the response.
            foreach (Dictionary<string, object> ele in offers)
            {
                bundles.Add(new TokenBundle(ele));
            }

            // Records the parse moment in whole seconds so the countdown can be aged on later
            // reads; this runs even when the response has no countdown.
            this.originalStartSecond = DateTime.Now.Ticks/TimeSpan.TicksPerSecond;
            if (result.ContainsKey(TokenSaleSecondsRemainingKey))
            {
                // The server value is read once here; later reads subtract elapsed local time
                // instead of asking the server again.
                this.StartValueOfSecondsTillEnd = System.Convert.ToInt32(result[TokenSaleSecondsRemainingKey]);
                hasTimer = true;
            }
        }

        public IEnumerator<TokenBundle> GetEnumerator()
        {
            return bundles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public string SaleImageUrl { get; private set; }

        private bool hasTimer = false;

        public bool HasTimer
        {
            get { return this.hasTimer; }
        }

        private long StartValueOfSecondsTillEnd;
        private long originalStartSecond;

        /// <summary>
        /// Subtracts the seconds elapsed since parsing from the starting value and clamps at zero:
        /// a start of 300 read 120 s later gives 180, and read 400 s later gives 0. Without a
        /// countdown in the response the start is 0, so this returns 0.
        /// </summary>
        public long TokenSaleSecondsRemaining
        {
            get
            {
                long secondNow = DateTime.Now.Ticks/TimeSpan.TicksPerSecond;
                long secondsLeftFromStart = StartValueOfSecondsTillEnd - (secondNow - originalStartSecond);
                return (secondsLeftFromStart > 0) ? secondsLeftFromStart : 0;
            }
        }

        /// <summary>
        /// True only if every bundle has a platform product, and an empty offer list yields true; a
        /// miss sets the flag false and the loop continues without changing the result again.
        /// </summary>
        public bool HasPlatformProducts
        {
            get
            {
                bool hasPlatformProducts = true;
                foreach (TokenBundle tokenBundle in this.bundles)
                {
                    if (tokenBundle.PlatformProduct == null)
                    {
                        hasPlatformProducts = false;
                    }
                }
                return hasPlatformProducts;
            }
        }

        #region equality

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ITokenBundleOffers other = obj as ITokenBundleOffers;
            if (other == null)
            {
                return false;
            }
            else
            {
                return this.Equals(other);
            }
        }

        /// <summary>
        /// Builds a set of the other side's product IDs and checks its size and each of this list's
        /// IDs against it, so {A,B} equals {B,A} while {A} differs from {A,C} by count. A duplicate
        /// ID on the other side makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public bool Equals(ITokenBundleOffers offers)
        {
            Dictionary<string, int> testSet = new Dictionary<string, int>();
            foreach (TokenBundle tokenBundle in offers)
            {
                testSet.Add(tokenBundle.ProductId, 1);
            }
            if (testSet.Count != this.bundles.Count)
            {
                return false;
            }
            foreach (TokenBundle tokenBundle in this)
            {
                if (!testSet.ContainsKey(tokenBundle.ProductId))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
