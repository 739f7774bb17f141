/*
 * Reads the Firebase current user; IsAnonymousOrNullUser tests for null first, so it never
 * dereferences a missing user.
 */
using Plugin.Firebase.Auth;

namespace WelraTix.DorsaZa.Base
{
    public static class DorsaZaSupport
    {
        public static bool IsNullUser()
        {
            return CrossFirebaseAuth.Current.CurrentUser == null;
        }

        public static bool IsAnonymousOrNullUser()
        {
            return IsNullUser() || CrossFirebaseAuth.Current.CurrentUser.IsAnonymous;
        }
    }
}
