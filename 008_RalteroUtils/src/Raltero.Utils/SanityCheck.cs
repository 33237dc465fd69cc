/*
 * Check returns the constant 3, and the constructor does nothing.
 */
namespace Raltero.Utils
{
    public class SanityCheck
    {
        public SanityCheck()
        {
        }

        public static int Check()
        {
            return 3;
        }
    }
}
