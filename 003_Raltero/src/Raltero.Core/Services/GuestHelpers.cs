using System;
using Raltero.Api;
using Raltero.Utils;
using System.Text;

namespace Raltero.Core.Services
{
    /// <summary>
    /// Guest user login and registration helpers.
    /// </summary>
    public static class GuestHelpers
    {
        public enum GuestPasswordAlgorithm
        {
            CasinoStyle,
            BingoStyle,
            UniformStyle,
        }

        private const string GuestEmailDomain = "donotreply.example";

        private static GuestPasswordAlgorithm passwordType = GuestPasswordAlgorithm.UniformStyle;

        /// <summary>
        /// Gets or sets the type password to use for guest users, default is Uniform Style
        /// </summary>
        /// <value>
        /// The type of the password.
        /// </value>
        public static GuestPasswordAlgorithm PasswordType
        {
            get
            {
                return passwordType;
            }
            set
            {
                passwordType = value;
            }
        }

        /// <summary>
        /// Determines whether the specified user name is the username of a guest user.
        /// </summary>
        /// <param name="userName">User name.</param>
        public static bool IsGuestUser(string userName)
        {
            if (userName == null)
            {
                return false;
            }

            return userName.StartsWith(RalteroApplication.Instance.ApplicationInfo.GuestUserPrefix);
        }

        /// <summary>
        /// Obfuscates a given data value by adding a position-dependent offset to each nibble
        /// to "scramble" the bits of the input data. 
        /// </summary>
        /// <param name="dataValue">The value to scramble.</param>
        /// <param name="bytesToUse">The number of bytes to use (6 to 8 inclusive).</param>
        /// <returns>The scrambled output value.</returns>
        public static long Munge(long dataValue, int bytesToUse)
        {   
            Validation.CheckRangeInclusive(bytesToUse, 6, 8, "bytesToUse");

            long dataCrypt = 0;
            int finalNibble = bytesToUse << 1;

            for(int curNibble = 0; curNibble < finalNibble; curNibble++)
            {
                dataCrypt <<= 4;
                dataCrypt |= ((dataValue & 0xf) + (curNibble + 1) * (20 - curNibble)) & 0xf;
                dataValue >>= 4;
            }

            return dataCrypt;
        }

        /// <summary>
        /// Reverses the string.
        /// </summary>
        /// <returns>The reversed string</returns>
        /// <param name="s">The string to reverse.</param>
        public static string ReverseString(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        private static string GetCleanSeed(string guestModeSeed)
        {
            var builder = new StringBuilder();

            foreach (char c in guestModeSeed)
            {
                if (Char.IsLetterOrDigit(c))
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Munges the passed seed.
        /// </summary>
        /// <returns>The munge result.</returns>
        /// <param name="seed">The seed string.</param>
        /// <param name="value">Processing value used as intermediate storage.</param>
        public static string GetMungeResult(string seed, out long value)
        {
            // Get only alpha-number chars
            seed = GetCleanSeed(seed);

            // Reverse the string to provide a consistent de-obfuscation
            seed = ReverseString(seed);

            // seed is treated as if it was a hex value and hence parsed thus
            value = Int64.Parse(seed, System.Globalization.NumberStyles.HexNumber);

            // Generate scrambled version of seed, throwing away any bits that'll exceed the return string length
            long munge = Munge(value, (seed.Length + 1) >> 1);

            // Construct a format string to return a string in the format "XY" where Y is the hex value we need to
            // return to have the same length as the seed
            string formatString = string.Format("X{0}", seed.Length);
            if (PasswordType == GuestPasswordAlgorithm.BingoStyle)
            {
                formatString = "X";
            }

            // Output the scrambled value
            return munge.ToString(formatString);
        }

        /// <summary>
        /// Gets the guest user data.
        /// </summary>
        /// <param name="userName">User name, populated on return.</param>
        /// <param name="password">Password, populated on return.</param>
        /// <param name="email">Email, populated on return.</param>
        public static void GetGuestUserData(out string userName, out string password, out string email)
        {
            string guestModeSeed = RalteroApplication.Instance.PlatformProvider.GuestModeSeed;
            if (guestModeSeed == null)
            {
                throw new Exception("Guest Mode seed not available. Guest mode not supported");
            }

            GetGuestUserData(guestModeSeed, out userName, out password, out email);
        }

        private static string TruncateString(string str, int maxLength)
        {
            if (str.Length > maxLength)
            {
                str = str.Substring(0, maxLength);
            }
            return str;
        }

        public static void GetNonIosGuestUserData(string input, out string userName, out string password, out string email)
        {
            string base64InputString = Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(input)).Replace("=", string.Empty);
            string firstMaxCharactersLimit = TruncateString(base64InputString, 21);

            userName = string.Format("{0}_{1}", RalteroApplication.Instance.ApplicationInfo.GuestUserPrefix, firstMaxCharactersLimit);
            password = base64InputString;
            email = string.Format("{0}_@{1}", firstMaxCharactersLimit, GuestEmailDomain);
        }

        public static void GetIosGuestUserData(string input, out string userName, out string password, out string email)
        {
            // Process pre-input value (used to generate the full processing value used by the rest of the function)
            long processingValue;
            string hexValue = GetMungeResult(input, out processingValue);

            userName = string.Format("{0}_{1}", RalteroApplication.Instance.ApplicationInfo.GuestUserPrefix, hexValue);
            if (PasswordType == GuestPasswordAlgorithm.CasinoStyle)
            {
                // Generate the full processing value by calling mungeResult to munge it to the 
                // appropriate length.
                password = GetMungeResult(hexValue, out processingValue);
            }
            else
            {
                password = hexValue;
            }

            // Return the email address which consists of the hex value, an underscore, an at-sign (@), and the guest email domain.
            email = string.Format("{0}_@{1}", hexValue, GuestEmailDomain);
        }

        /// <summary>
        /// Gets the guest user data for the given input.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <param name="userName">User name, populated on return.</param>
        /// <param name="password">Password, populated on return.</param>
        /// <param name="email">Email, populated on return.</param>
        /// <exception cref="NotSupportedException">If PasswordType has an unsupported value.</exception>
        public static void GetGuestUserData(string input, out string userName, out string password, out string email)
        {
            if (PasswordType == GuestPasswordAlgorithm.BingoStyle || PasswordType == GuestPasswordAlgorithm.CasinoStyle)
            {
                GuestHelpers.GetIosGuestUserData(input, out userName, out password, out email);
            }
            else if (PasswordType == GuestPasswordAlgorithm.UniformStyle)
            {
                GuestHelpers.GetNonIosGuestUserData(input, out userName, out password, out email);
            }
            else
            {
                throw new NotSupportedException("Unsupported value for PasswordType");
            }
        }
    }
}
