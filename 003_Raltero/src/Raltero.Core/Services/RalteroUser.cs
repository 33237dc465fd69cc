using System;
using System.Collections.Generic;
using System.Collections;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Events;
using UnityEngine;

namespace Raltero.Core.Services
{
    /// <remarks>AsyncResultHandler<Texture2D> usages: ProfileThumbnail & ProfilePicture</remarks>
    public class RalteroUser : IUser
    {        
        private long tokenBalance;

        /// <summary>
        /// Initializes a new instance of the <see cref="Raltero.Core.Services.RalteroUser"/> class.
        /// </summary>
        /// <param name='userSession'>
        /// User session.
        /// </param>
        /// <remarks>AsyncResultHandler<Texture2D> usages: ProfileThumbnail & ProfilePicture</remarks>
        public RalteroUser(IUserSession userSession)
        {
            Validation.CheckNotNull(userSession, "userSession");
            UserSession = userSession;
            tokenBalance = userSession.TokenBalance;

            profileThumbnailHandlers = new List<AsyncResultHandler<Texture2D>>();
            profilePhotoHandlers = new List<AsyncResultHandler<Texture2D>>();
        }

        private EventHandler<ValueChangedEventArgs<long>> tokenBalanceChangedListeners;

        /// <summary>
        /// Occurs when the RalteroUser's stored TokenBalance has changed.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<long>> TokenBalanceChanged
        {
            add
            {
                tokenBalanceChangedListeners += value;
                value(this, new ValueChangedEventArgs<long>(TokenBalance));
            }

            remove
            {
                tokenBalanceChangedListeners -= value;
            }
        }
        
        public void SetTokenBalance(long newBalance)
        {
            TokenBalance = newBalance;
        }

        public long AdjustTokenBalance(long adjustment)
        {
            return TokenBalance = TokenBalance + adjustment;
        }

        /// <summary>
        /// Adjusts the user's token balance for a wager, throws a <see cref="InsufficientFundsException"/> if the user has insufficient funds.
        /// </summary>
        /// <param name="wagerAmount">The amount to wager</param>
        /// <returns>The new TokenBalance</returns>
        public long AdjustForWager(long wagerAmount)
        {
            Validation.CheckNotNegative(wagerAmount, "wagerAmount");
            if (wagerAmount > TokenBalance)
            {
                throw new Api.InsufficientFundsException(wagerAmount);
            }

            // Synronize changes locally with those on the platform
            var accountService = RalteroApplication.Instance.GetRequiredService<IAccountServices>();
            accountService.AdjustPlayerTokenBalance(UserSession, -wagerAmount, RalteroApplication.Instance.GameService.ActiveGame);

            return TokenBalance = TokenBalance - wagerAmount;
        }

        /// <summary>
        /// Adjusts the user's token balance for winnings. This will use the GameID for the currently active game in <see cref="GameService"/>. Throws if winAmount is negative.
        /// </summary>
        /// <param name="winAmount">Win amount.</param>
        /// <returns>The new TokenBalance</returns>
        public long AdjustForWinnings(long winAmount)
        {
            return AdjustForWinnings(winAmount, RalteroApplication.Instance.GameService.ActiveGame);
        }

        /// <summary>
        /// Adjusts the user's token balance for winnings. The supplied gameId will be used as the GameID when reporting to the platform. Throws if winAmount is negative.
        /// </summary>
        /// <param name="winAmount">Win amount.</param>
        /// <param name="gameId">Game Id.</param>
        /// <returns>The new TokenBalance</returns>
        public long AdjustForWinnings(long winAmount, string gameId)
        {
            return AdjustForWinnings(winAmount, new RalteroBonusGameDescriptor(gameId));
        }
        
        /// <summary>
        /// Adjusts the user's token balance for winnings. The supplied activeGame will be used as the GameID when reporting to the platform. Throws if winAmount is negative.
        /// </summary>
        /// <param name="winAmount">Win amount.</param>
        /// <param name="activeGame"></param>
        /// <returns>The new TokenBalance</returns>
        public long AdjustForWinnings(long winAmount, IGameDescriptor activeGame )
        {
            Validation.CheckNotNegative(winAmount, "winAmount");

            // Synronize changes locally with those on the platform
            var accountService = RalteroApplication.Instance.GetRequiredService<IAccountServices>();
            accountService.AdjustPlayerTokenBalance(UserSession, winAmount, activeGame);

            return TokenBalance = TokenBalance + winAmount;
        }

        /// <summary>
        /// Gets the user session associated with this user.
        /// </summary>
        /// <value>
        /// The user session.
        /// </value>
        public IUserSession UserSession { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Raltero.Core.Services.RalteroUser"/> is guest.
        /// </summary>
        /// <value>
        /// <c>true</c> if is guest; otherwise, <c>false</c>.
        /// </value>
        public bool IsGuest
        {
            get
            {
                return GuestHelpers.IsGuestUser(UserSession.Username);
            }
        }

        /// <summary>
        /// Gets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        public string UserID
        {
            get 
            {
                object userId = UserSession.Session["user_id"];
   
                // We are using the ToString here to cast our value
                // because the core and API projects have different definitions of
                // Dictionary<string, object>
                return userId.ToString();
            }
        }

        /// <summary>
        /// Gets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        public string Username 
        { 
            get 
            { 
                return UserSession.Username; 
            } 
        }

        /// <summary>
        /// Gets the display name for this user.
        /// </summary>
        /// <value>
        /// "Guest" for guest users; otherwise, first and last name, or the username if those are not set
        /// </value>
        public string DisplayName
        {
            get
            {
                string displayName = UserSession.Firstname + " " + UserSession.Lastname;
                if(displayName == " ")
                {
                    return IsGuest ? "Guest" : Username;
                }
                
                return IsGuest ? "Guest" : displayName;
            }
        }

        /// <summary>
        /// Gets the email address for this user.
        /// </summary>
        /// <value>
        /// "N/A" for guest users; otherwise, the user's email address
        /// </value>
        public string Email
        {
            get
            {
                return IsGuest ? "N/A" : UserSession.Email;
            }
        }

        /// <summary>
        /// The user's stored token balance. Setting the value sends a TokenBalanceChanged event.
        /// </summary>
        public long TokenBalance
        {
            get
            {
                return tokenBalance;
            }

            private set
            {
                if (value != tokenBalance)
                {
                    // enforce minimum limit on set
                    tokenBalance = Math.Max(0, value);

                    SendTokenBalanceUpdate();
                }
            }
        }

        private bool ThumbnailDownloadInProgress
        {
            get
            {
                lock (this)
                {
                    return thumbnailDownloadInProgress;
                }
            }

            set
            {
                lock (this)
                {
                    thumbnailDownloadInProgress = value;
                }
            }
        }

        private const string ProfileThumbnailTarget = "profile.thumbnail";
        private const string ProfilePhotoTarget = "profile.photo";

        private const string ProfileThumbnailDefaultFilename = "default_sm.png";
        private const string ProfilePhotoDefaultFilename = "default_lg.png";

        private const string DefaultProfileResource = "Textures/DefaultProfile";

        private IList<AsyncResultHandler<Texture2D>> profileThumbnailHandlers;
        private bool thumbnailDownloadInProgress;

        /// <summary>
        /// Requests the user's profile square thumbnail image.
        /// </summary>
        /// <param name="clientHandler">Client handler called when image has been retrieved</param>
        public void GetProfileThumbnail(AsyncResultHandler<Texture2D> clientHandler)
        {           
            var auditor = new AuditHelper(this);

            if(string.IsNullOrEmpty(UserSession.ThumbnailUrl) || FileNameMatches(UserSession.ThumbnailUrl, ProfileThumbnailDefaultFilename))
            {
                auditor.AuditDebug("GetProfileThumbnail", "using default", "loading resource and executing clientHandler");
                var defaultProfileObject = Resources.Load(DefaultProfileResource);
                if (defaultProfileObject == null)
                {
                    auditor.AuditDebug("GetProfileThumbnail", "using default", "resource is null");
                }
                var defaultProfileImage = defaultProfileObject as Texture2D;
                clientHandler(new AsyncCallResult<Texture2D>(defaultProfileImage));
            }
            else
            {
                auditor.AuditDebug("GetProfileThumbnail", "loading image", "dowloading image via texture service");
                profileThumbnailHandlers.Add(clientHandler);
                if (!ThumbnailDownloadInProgress)
                {
                    ThumbnailDownloadInProgress = true;
                    var downloadService = RalteroApplication.Instance.GetService<ITextureDownloadService>();
                    downloadService.DownloadTexture(UserSession.ThumbnailUrl, ProfileThumbnailTarget, DownloadProfileThumbnailHandler);
                }
            }
        }

        private IList<AsyncResultHandler<Texture2D>> profilePhotoHandlers;
        private bool photoDownloadInProgress;

        private bool PhotoDownloadInProgress
        {
            get
            {
                lock (this)
                {
                    return photoDownloadInProgress;
                }
            }

            set
            {
                lock (this)
                {
                    photoDownloadInProgress = value;
                }
            }
        }

        /// <summary>
        /// Requests the user's medium-sized profile image.
        /// </summary>
        /// <param name="clientHandler">Client handler called when image has been retrieved</param>
        public void GetProfilePhoto(AsyncResultHandler<Texture2D> clientHandler)
        {
            if(string.IsNullOrEmpty(UserSession.PhotoUrl) || FileNameMatches(UserSession.PhotoUrl, ProfilePhotoDefaultFilename))
            {
                Texture2D defaultProfileImage = Resources.Load(DefaultProfileResource) as Texture2D;
                clientHandler(new AsyncCallResult<Texture2D>(defaultProfileImage));
            }
            else
            {
                profilePhotoHandlers.Add(clientHandler);
                if (!PhotoDownloadInProgress)
                {
                    PhotoDownloadInProgress = true;
                    var downloadService = RalteroApplication.Instance.GetService<ITextureDownloadService>();
                    downloadService.DownloadTexture(UserSession.PhotoUrl, ProfilePhotoTarget, DownloadProfilePhotoHandler);
                }
            }
        }

        private void SendTokenBalanceUpdate()
        {
            if (tokenBalanceChangedListeners != null)
            {
                tokenBalanceChangedListeners(this, new ValueChangedEventArgs<long>(TokenBalance));
            }
        }

        private void DownloadProfileThumbnailHandler(AsyncCallResult<Texture2D> result)
        {
            ThumbnailDownloadInProgress = false;
            foreach(var callback in profileThumbnailHandlers)
            {
                callback(result);
            }

            // reset handler list
            profileThumbnailHandlers = new List<AsyncResultHandler<Texture2D>>();
        }

        private void DownloadProfilePhotoHandler(AsyncCallResult<Texture2D> result)
        {
            PhotoDownloadInProgress = false;
            foreach(var callback in profilePhotoHandlers)
            {
                callback(result);
            }

            // reset handler list
            profilePhotoHandlers = new List<AsyncResultHandler<Texture2D>>();
        }

        private bool FileNameMatches(string url, string fileName)
        {
            Validation.CheckNotNull(url, "url");
            Validation.CheckNotNull(fileName, "fileName");

            var urlParts = url.Split('/');

            if (fileName.Equals(urlParts[urlParts.Length - 1]))
            {
                return true;
            }

            return false;
        }
    }
}
