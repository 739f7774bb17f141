/*
 * Static values shared between pages; IsFromAuthScreen is true whenever AuthUrl is non-null, so
 * clearing AuthUrl resets it.
 */
namespace WelraTix.DorsaZa.Base
{
    public static class ApiTemp
    {
        public static bool IsFroMobile { get; set; }
        public static bool IsRecovery { get; set; }
        public static string AuthUrl { get; set; }
        public static bool IsFromAuthScreen
        {
            get { return AuthUrl != null; }
        }
    }
}
