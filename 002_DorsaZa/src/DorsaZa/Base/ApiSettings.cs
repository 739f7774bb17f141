/*
 * Three flags persisted through Xamarin.Essentials Preferences, each stored under its own property
 * name, so renaming a property loses the value already stored. When nothing is stored,
 * RequireLoginVerification reads as true and the other two read as false.
 */
using Xamarin.Essentials;

namespace WelraTix.DorsaZa.Base
{
    public static class ApiSettings
    {
        public static bool RequireDeviceSecurity
        {
            get { return Preferences.Get(nameof(RequireDeviceSecurity), false); }
            set { Preferences.Set(nameof(RequireDeviceSecurity), value); }
        }

        public static bool RequireLoginVerification
        {
            get { return Preferences.Get(nameof(RequireLoginVerification), true); }
            set { Preferences.Set(nameof(RequireLoginVerification), value); }
        }

        public static bool UserHasPublicKeyOnTheServer
        {
            get { return Preferences.Get(nameof(UserHasPublicKeyOnTheServer), false); }
            set { Preferences.Set(nameof(UserHasPublicKeyOnTheServer), value); }
        }
    }
}
