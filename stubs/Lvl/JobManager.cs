// Stands in for the Lvl utilities' job manager: no jobs run, so there is nothing to clean up.
namespace Lvl.Utils.Threading
{
    public static class JobManager
    {
        public static void StaticCleanup()
        {
        }
    }
}
