/*
 * Exposes a user's identity strings, guest flag and session, plus a token balance that can be set
 * directly or changed through general, wager and winnings adjustments. Each adjustment returns a
 * long, and balance changes are announced through an event carrying ValueChangedEventArgs of long.
 * Profile thumbnail and photo are delivered asynchronously as Texture2D through result handlers.
 */
using System;
using Raltero.Utils;
using Raltero.Utils.Events;
using UnityEngine;

namespace Raltero.Api
{
    /// <summary>
    /// Represents a user interface which stores user information about tokens and sessions.
    /// </summary>
    public interface IUser
    {
        event EventHandler<ValueChangedEventArgs<long>> TokenBalanceChanged;

        IUserSession UserSession { get; }

        bool IsGuest { get; }

        long TokenBalance { get; }
        void SetTokenBalance(long newBalance);
        long AdjustTokenBalance(long adjustment);
        long AdjustForWager(long wagerAmount);
        long AdjustForWinnings(long winAmount);
        long AdjustForWinnings(long winAmount, string gameId);

        string UserID { get; }

        string Username { get; }

        string Email { get; }

        string DisplayName { get; }

        void GetProfileThumbnail(AsyncResultHandler<Texture2D> clientHandler);

        void GetProfilePhoto(AsyncResultHandler<Texture2D> clientHandler);
    }
}
