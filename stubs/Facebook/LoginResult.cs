// Stands in for the Facebook SDK's LoginResult: the keys of a login result.
namespace Facebook.Unity
{
    public class LoginResult
    {
        public const string UserIdKey = "user_id";
        public const string ExpirationTimestampKey = "expiration_timestamp";
        public const string PermissionsKey = "permissions";
        public const string AccessTokenKey = "access_token";
    }
}
