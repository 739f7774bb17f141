/*
 * Shows a fingerprint prompt each time the page appears and again on each unlock button tap, and
 * pops the page off the modal stack once authentication succeeds. A static flag records whether
 * the lock page is on screen: it is cleared when the page disappears or authentication succeeds.
 */
using System;
using WelraTix.DorsaZa.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

namespace WelraTix.DorsaZa.Views
{
    public partial class LockPage : ContentPage
    {
        public static bool IsShowingLock;
        public LockPage()
        {
            InitializeComponent();
            authImage.TextColor = CircleColors.PrimaryGreen;
            authImage.FontSize = 130;
            authImage.Text = "\ue897";///lock icon
            unlockButton.Clicked += UnlockButton_Clicked;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            TryToUnlock();
            // TryToUnlock is async void and returns at its first await, so this flag is set while
            // the prompt is still open.
            IsShowingLock = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IsShowingLock = false;
        }

        void UnlockButton_Clicked(object sender, EventArgs e)
        {
            TryToUnlock();
        }

        /// <summary>
        /// A failed or cancelled prompt leaves the page in place so the button can retry.
        /// </summary>
        async void TryToUnlock()
        {
            var request = new AuthenticationRequestConfiguration("Authentication Required", "Please verify your identity.");
            var result = await CrossFingerprint.Current.AuthenticateAsync(request);

            if (result.Authenticated)
            {
                IsShowingLock = false;
                await Shell.Current.Navigation.PopModalAsync();
            }
        }
    }
}
