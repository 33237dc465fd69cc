/*
 * Defines the contract for a bonus game: a MonoBehaviour whose Play coroutine receives one
 * BonusGameArgs. That object pairs read-only bet parameters with a mutable results object. The
 * bet-only constructor starts results at zero payout, and payout and freeSpins are settable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace IxnoLio.BonusGame
{
    public abstract class ABonusGame : MonoBehaviour, IBonusGame
    {
        public abstract IEnumerator Play(BonusGameArgs args);
    }

    public class BonusGameArgs
    {
        public IBonusGameParams Parameters;
        public IBonusGameResults Results;

        public BonusGameArgs(long betAmount)
        {
            Parameters = new BonusGameParams(betAmount);
            Results = new BonusGameResults(0);
        }

        /// <summary>
        /// Stores the supplied parameter and result implementations as given, with no null check.
        /// </summary>
        public BonusGameArgs(IBonusGameParams p, IBonusGameResults r)
        {
            Parameters = p;
            Results = r;
        }
    }

    public class BonusGameParams : IBonusGameParams
    {
        private long _betAmount;
        public long betAmount
        {
            get { return _betAmount; }
        }

        public BonusGameParams(long betAmount)
        {
            _betAmount = betAmount;
        }
    }

    public class BonusGameResults : IBonusGameResults
    {
        private long _payout;
        public long payout
        {
            get { return _payout; }
            set { _payout = value; }
        }

        public int freeSpins { get; set; }

        public BonusGameResults(long payout)
        {
            _payout = payout;
        }
    }
}
