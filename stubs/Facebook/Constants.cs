// Stands in for the Facebook SDK's Constants: not a web build.
namespace Facebook.Unity
{
    public static class Constants
    {
        public static bool IsWeb
        {
            get { return false; }
        }
    }
}
