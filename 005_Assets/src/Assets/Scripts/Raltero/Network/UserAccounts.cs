using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// The UserAccounts class represents the account objects within the response 
    /// returned from the successful authentication.  A UserAccounts object may
    /// include multiple user accounts and currency balance information.
    /// </summary>
    [System.Serializable]
    public class UserAccounts : IEnumerable<UserAccount>
    {
        #region private members

        private const string UserNameKey = "username";
        private const string OodlesBalanceKey = "oodles_balance";
        private const string BalanceKey = "balance";
        private const string UserContextKey = "userContext";

        private Dictionary<string, UserAccount> userAccountLookup;

        #endregion

        public UserAccounts(Dictionary<string, object> result)
        {
            Validation.CheckNotNull(result, "result");
            this.CreateFromResponse(result);
        }

        /// <summary>Returns the Raltero user account information.</summary>
        public UserAccount RalteroUser
        {
            get
            {
                return this.GetUserAccount(ProxyContextType.Raltero);
            }
        }

        /// <summary>Returns the GARTANIA user account information.</summary>
        public UserAccount GartaniaUser
        {
            get
            {
                return this.GetUserAccount(ProxyContextType.Gartania);
            }
        }

        /// <summary>
        /// Looks up user account information in associated with the context.  If there is no user account
        /// information associated with the context then a null value is returned.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public UserAccount GetUserAccount(string context)
        {
            Validation.CheckNotNull(context, "context");
            UserAccount userAccount;
            this.UserAccountLookup.TryGetValue(context, out userAccount);
            return userAccount;
        }

        /// <summary>
        /// Looks up user account information in associated with the proxy context type.  If there is no user account
        /// information associated with the proxy context type then a null value is returned.
        /// </summary>
        /// <param name="contextType"></param>
        
        public UserAccount GetUserAccount(ProxyContextType contextType)
        {
            return this.GetUserAccount(contextType.ToString());
        }

        #region private helpers

        /// <summary>Returns the user account lookup table by user context</summary>
        private Dictionary<string, UserAccount> UserAccountLookup
        {
            get { return userAccountLookup ?? (userAccountLookup = new Dictionary<string, UserAccount>(StringComparer.InvariantCultureIgnoreCase)); }
        }



        /// <summary>Reads the account information from the result and stores each user account
        /// by its user context.</summary>
        private void CreateFromResponse(Dictionary<string, object> result)
        {
            Validation.CheckNotNull(result, "result");
            foreach (Dictionary<string,object> account in (IEnumerable)result["accounts"])
            {
                var userAccount = new UserAccount(
                    account[UserNameKey] as string, 
                    Convert.ToInt64(account[BalanceKey]),
                    account.ContainsKey(OodlesBalanceKey) ? (long?)account[OodlesBalanceKey] : null,
                    account[UserContextKey] as string);
                this.UserAccountLookup.Add(userAccount.UserContext, userAccount);
            }
        }

        #endregion

        #region IEnumerable

        public IEnumerator<UserAccount> GetEnumerator()
        {
            return this.UserAccountLookup.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.UserAccountLookup.Values.GetEnumerator() as System.Collections.IEnumerator;
        }

        #endregion
    }
}
