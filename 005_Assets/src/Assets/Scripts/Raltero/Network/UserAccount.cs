using System;
using System.Linq;
using Raltero.Api;

namespace Raltero.Network
{
    /// <summary>
    /// The UserAccount structure represents the account object within the response 
    /// returned from the successful authentication.
    /// </summary>
    [System.Serializable]
    public class UserAccount
    {
        public UserAccount(string userName, long balance, long? oodles, string userContext)
        {

            this.UserName = userName;
            this.UserContext = userContext;
            this.OodlesBalance = oodles;
            this.TokenBalance = balance;
        }

        /// <summary>The user context associated to this acccount</summary>
        public string UserContext { get; private set; }
        #pragma warning disable
        /// <summary>The user name or email address of the user account</summary>
        private string UserName { set; get; }
        /// <summary>The oodle balance associated with the user account</summary>
        public long? OodlesBalance { get; private set; }
        /// <summary>The GARTANIA token balance associated with the user account</summary>
        public long TokenBalance { get; private set; }
        #pragma warning restore
    }
}
