/*
 * Makes sure a Firebase user is signed in. When there is no user or only an anonymous one, the
 * stored login and password are used; with no stored login, anonymous sign-in happens only when no
 * user exists at all, so an existing anonymous session is kept.
 */
using System.Threading.Tasks;
using Plugin.Firebase.Auth;

namespace WelraTix.DorsaZa.Base
{
    public static class DorsaZa
    {
        public static async Task CheckCurrentUser()
        {
            if (!DorsaZaSupport.IsAnonymousOrNullUser())
            {
                return;
            }

            string login = await DorsaZaUtils.GetFromSecureStore("login");
            if (!string.IsNullOrEmpty(login))
            {
                await CrossFirebaseAuth.Current.SignInWithEmailAndPasswordAsync(login, await DorsaZaUtils.GetFromSecureStore("password"));
            }
            else if (DorsaZaSupport.IsNullUser())
            {
                await CrossFirebaseAuth.Current.SignInAnonymouslyAsync();
            }
        }
    }
}
