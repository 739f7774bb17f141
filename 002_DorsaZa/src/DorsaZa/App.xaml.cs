/*
 * Routes app actions to UI work through one path. The constructor subscribes OnAction to a
 * MessagingCenter string channel on the main thread, and Firebase pushes with an "action" data
 * entry are forwarded onto that same channel. Start and resume both raise the security action
 * first. On start, the app then checks the user, runs the handshake and refreshes the user, in
 * that order. Deep links with one scheme prefix go to the browser page, either directly or through
 * a static field. ProcessImport stores imported credentials and keys, then repeats the start
 * sequence.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Plugin.Firebase.Auth;
using Plugin.Firebase.CloudMessaging;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using WelraTix.DorsaZa.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WelraTix
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new AppShell();
            MessagingCenter.Subscribe<string>(this, ApiCaller.CHANNEL_NAME, (action) => Device.BeginInvokeOnMainThread(() => OnAction(action)));
            // Removing the handler before adding it keeps a single registration of the static
            // handler if App is constructed more than once.
            CrossFirebaseCloudMessaging.Current.NotificationReceived -= OnNotificationReceived;
            CrossFirebaseCloudMessaging.Current.NotificationReceived += OnNotificationReceived;
        }

        private static void OnNotificationReceived(object sender, FCMNotificationReceivedEventArgs e)
        {
            // Notifications without an action entry are ignored.
            if (e.Notification.Data.TryGetValue("action", out var action))
            {
                MessagingCenter.Send(action, ApiCaller.CHANNEL_NAME);
            }
        }

        protected override async void OnStart()
        {
            OnAction(ApiCaller.CALL_SECURITY);
            await DorsaZa.Base.DorsaZa.CheckCurrentUser();
            await ApiCaller.Instance.CallHandShake();
            await DorsaZaUtils.GetUpdatedDorsaZaUser();
        }

        protected override void OnResume()
        {
            OnAction(ApiCaller.CALL_SECURITY);
            MessagingCenter.Send(this, "AppResumed");
        }

        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            if (uri.OriginalString.StartsWith("welratix://open/"))
            {
                // When the browser page is already on top, the link is handed to it and no
                // navigation happens.
                if (Shell.Current.Navigation.NavigationStack.LastOrDefault() is CircleBrowser)
                {
                    CircleBrowser.LoadUrlFromDeeplink(uri.OriginalString);
                    return;
                }

                //NOTE: the new browser page opens the link when it appears
                CircleBrowser._deepLinkUrl = uri.OriginalString;
                await Shell.Current.GoToAsync("//BrowserTab/Browser");
            }
        }

        private async void OnAction(string action)
        {
            var modalStack = Shell.Current.Navigation.ModalStack;
            switch (action)
            {
                case ApiCaller.CALL_SECURITY:
                    if (ApiSettings.RequireDeviceSecurity && !LockPage.IsShowingLock)
                    {
                        // The flag is set before the awaited push, so a second security action
                        // that arrives meanwhile does not stack another lock page.
                        LockPage.IsShowingLock = true;
                        await Shell.Current.Navigation.PushModalAsync(new LockPage());
                    }
                    break;
                case ApiCaller.CALL_INITIAL_SCREEN:
                    // Only one recovery page is kept in the modal stack; actions that match no
                    // case are ignored.
                    if (!modalStack.Any(page => page is RecoverResetAccount))
                    {
                        await Shell.Current.Navigation.PushModalAsync(new RecoverResetAccount(true));
                    }
                    break;
                case ApiCaller.CALL_WIPE_DEVICE:
                    await DorsaZaUtils.WipeUserDevice();
                    break;
                case ApiCaller.CALL_PROCESS_IMPORT:
                    await ProcessImport();
                    break;
            }
        }

        private async Task ProcessImport()
        {
            DorsaZaUser user = await ApiCaller.Instance.CallGetImportLoginDetails();
            // A null user ends the import with nothing stored.
            if (user == null)
            {
                return;
            }

            await SecureStorage.SetAsync("login", user.login);
            await SecureStorage.SetAsync("password", user.password);
            // The sign-out, user check and handshake run after the credentials are stored,
            // repeating the start sequence with them in place.
            await CrossFirebaseAuth.Current.SignOutAsync();
            await DorsaZa.Base.DorsaZa.CheckCurrentUser();
            await ApiCaller.Instance.CallHandShake();
            if (user.encryptedPvtKey != null)
            {
                // The decrypted XML key is saved twice: once with its private parameters and once
                // as public-only XML.
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(await DorsaZaUtils.DecryptText(user.encryptedPvtKey));
                    await SecureStorage.SetAsync("RSAPrivateXMLKey", rsa.ToXmlString(true));
                    await SecureStorage.SetAsync("RSAPublicXMLKey", rsa.ToXmlString(false));
                }
            }

            await DorsaZaUtils.GetUpdatedDorsaZaUser();
            await Shell.Current.Navigation.PushAsync(new SuccessPage(false, AuthTypes.twoFactor, "Your account was imported to this device."));
        }
    }
}
