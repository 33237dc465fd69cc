// Stands in for the older Facebook SDK's global FB class (UserId, Logout), over Facebook.Unity.FB.
public class FB : Facebook.Unity.FB
{
    // Never logged in: no user.
    public static string UserId
    {
        get { return ""; }
    }

    public static void Logout()
    {
        LogOut();
    }
}
