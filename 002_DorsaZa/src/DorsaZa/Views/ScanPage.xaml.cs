/*
 * Lets the user hand a login link to an AuthCheckPage, either by scanning a QR code or by having a
 * matching link picked up from the clipboard. Scanning is enabled only once a private key is found
 * in the secure store. Each time the page appears, and on every "AppResumed" message while it is
 * subscribed, the page waits two seconds and then checks the clipboard on the main thread. Two
 * static flags are shared by all instances: one tracks whether a ScanPage is on screen, the other
 * blocks overlapping clipboard checks. Both paths end in CheckCode, which rejects device codes and
 * unknown links before navigating.
 */
using System;
using System.Threading.Tasks;
using WelraTix.DorsaZa.Base;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ZXing.Mobile;

namespace WelraTix.DorsaZa.Views
{
    public partial class ScanPage : ContentPage
    {
        /// <summary>
        /// Static, so a clipboard check in progress on any instance makes every other check return
        /// early.
        /// </summary>
        private static Boolean IsChecking = false;
        private static Boolean IsBeingShown = false;

        public ScanPage()
        {
            InitializeComponent();

            scanButton.Clicked += ScanButton_Clicked;
            CheckButton();
            SubscribeToAppResumed();
        }



     
        private void SubscribeToAppResumed()
        {

            // Unsubscribing first stops repeated calls (from the constructor and each OnAppearing)
            // from stacking duplicate handlers. Both string and App senders are handled, so either
            // kind of "AppResumed" publisher triggers a check.
            MessagingCenter.Unsubscribe<string>(this, "AppResumed");
            MessagingCenter.Subscribe<string>(this, "AppResumed", (sender) =>
            {
                Console.WriteLine("ScanPage - OnAppResume will be triggered by Subscribe");
                OnAppResume();
            });


            MessagingCenter.Unsubscribe<App>(this, "AppResumed");
            MessagingCenter.Subscribe<App>(this, "AppResumed", (sender) =>
            {
                Console.WriteLine("ScanPage - OnAppResume will be triggered by Subscribe");
                OnAppResume();
            });

        }
        public void OnAppResume()
        {
            Console.WriteLine("ScanPage - OnAppResume was called");

            // The delay runs off the UI thread, so the continuation hops back to the main thread
            // before reading controls and the clipboard.
            Task.Delay(2000).ContinueWith(c => {
                Device.BeginInvokeOnMainThread(async () => {
                    await CheckClipboard();
                });
            });




        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsBeingShown = true;
            Title = "Authenticate";
            if (!Shell.GetTabBarIsVisible(this))
            {
                Shell.SetTabBarIsVisible(this, true);
            }

            CheckButton();
            SubscribeToAppResumed();

            OnAppResume();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Resume messages are ignored while another page is shown; OnAppearing subscribes
            // again.
            MessagingCenter.Unsubscribe<App>(this, "AppResumed");
            MessagingCenter.Unsubscribe<string>(this, "AppResumed");
            IsBeingShown = false;
        }


        private async void CheckButton()
        {
            // The button stays hidden until the key lookup finishes. With no stored key it stays
            // hidden and the label shows reset instructions, which also makes CheckClipboard
            // return at its first guard.
            scanButton.IsVisible = false;
            scanLoading.IsVisible = true;
           var rsaKey = await DorsaZaUtils.GetFromSecureStore("RSAPrivateXMLKey");
            if (String.IsNullOrEmpty(rsaKey))
            {
                scanLoading.Text = "Encryption keys not detected.\nPlease resolve by restarting the setup process.\nGo to Settings > Recover/Reset account > Start Fresh - New Account";
            }
            else { 
                scanButton.IsVisible = true;
                scanLoading.IsVisible = false;
            }
        }

        private Boolean IsCurrentPage()
        {
            return IsBeingShown;
        }


        private async Task CheckClipboard()
        {
            // A clipboard check needs all three: scanning enabled, no other check running, and the
            // page on screen.
            if (!scanButton.IsVisible)
            {
                Console.WriteLine("CheckClipboard scanButton.IsVisible == false");
                return;
            }
            if (IsChecking)
            {
                Console.WriteLine("CheckClipboard IsChecking = true");
                return;
            }
            if (!IsCurrentPage()) {
                Console.WriteLine("CheckClipboard is not Current");
                return;
            }
            IsChecking = true;
            string clipboardText =  await Xamarin.Essentials.Clipboard.GetTextAsync();
            if (!string.IsNullOrEmpty(clipboardText))
            {
                if (clipboardText.StartsWith("https://login.sample-one.example/") || clipboardText.StartsWith("https://entry.sample-two.example/") || clipboardText.StartsWith("https://login.sample-two.example/"))
                {

                    // Passing true marks the code as coming from the clipboard rather than the
                    // camera. The clipboard is emptied afterwards so the same link is not picked
                    // up again on the next resume.
                    await CheckCode(clipboardText, true);
                    //clear clipboard
                    await Xamarin.Essentials.Clipboard.SetTextAsync(string.Empty);
                }
            }
            IsChecking = false;
        }
      
        private async void ScanButton_Clicked(object sender, EventArgs e)
        {
            var scanner = new MobileBarcodeScanner();
            var result = await scanner.Scan();

            // A null result means the scan ended without a code, so nothing happens.
            if (result != null)
            {
                await CheckCode(result.Text);
            }
        }

        private async Task CheckCode(String code, Boolean isMobile = false)
        {
            // Device-pairing codes are caught first and sent to the devices screen instead. Only
            // links with one of the three accepted prefixes reach navigation.
            if (code.StartsWith(ApiCaller.DEFAULT_IMPORT))//device code
            {
                DorsaZaUtils.ShowError("Device Code detected", "Please go to 'Settings' -> 'My Devices' -> 'Add New Device' to scan this QRCode");
                return;
            }
            if (!code.StartsWith("https://login.sample-one.example/") && !code.StartsWith("https://entry.sample-two.example/") && !code.StartsWith("https://login.sample-two.example/"))
            {
                DorsaZaUtils.ShowError("Whoops", "This code is not valid for this app");
                return;
            }

            // OnAppearing sets the title back to "Authenticate" when this page shows again.
            Title = "";
            AuthCheckPage authCheckPage = new AuthCheckPage(code, isMobile);
            if (authCheckPage != null)
            {
                Console.WriteLine("ScanPage - Navigating to AuthCheckPage with code="+code);

                await Shell.Current.Navigation.PushAsync(authCheckPage);
            } else
            {
                  
                Console.WriteLine("AuthCheckPage is null");
            }

        }

    }
}
