/*
 * Keeps the current user info and the handshake in memory; setting HandShake also starts a
 * SecureStorage write of its selectedKey without awaiting it, and EncryptText and DecryptText read
 * that key back.
 */
using WelraTix.DorsaZa.Models;
using Xamarin.Essentials;

namespace WelraTix.DorsaZa.Base
{
    public static class ApiState
    {
        private static HandShakeObject handShake;

        public static DorsaZaUserInfo CurrentAuthUserInfo { get; set; }

        public static HandShakeObject HandShake
        {
            get { return handShake; }
            set
            {
                handShake = value;
                SecureStorage.SetAsync("selectedKey", value.selectedKey);
            }
        }
    }
}
