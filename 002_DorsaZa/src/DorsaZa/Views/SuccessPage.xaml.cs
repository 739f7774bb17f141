/*
 * Shows the result screen after a login, two-factor or authorization step. The constructor stores
 * its options and calls UpdateViews, which picks the title, icon, sentences and home-button
 * action, then starts a countdown. TriggerGoBack reschedules itself once a second on the main
 * thread and calls BackPressed when the count runs out. BackPressed runs from the hardware back
 * button, the default home-button handler or the countdown; it cancels the countdown token, then
 * runs the supplied callback or pops to the root page.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelraTix.DorsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuccessPage : ContentPage
    {
        private bool IsFail;
        private AuthTypes AuthType;
        private string SuccessSentence;
        private Func<Task> Func;
        private bool IsFromMobile;
        private string IconString;
        private CancellationTokenSource GoingBackCancellation = new CancellationTokenSource();
        /// <summary>
        /// Starting count: each tick subtracts one before showing it, so the label reads 6 down to
        /// 0 and the return fires on the seventh tick, about seven seconds in.
        /// </summary>
        private int GoingBackSec = 7;
        public SuccessPage(bool isFail = false, AuthTypes authType = AuthTypes.login, string successSentence = null, Func<Task> function = null, bool isFromMobile = false, string iconString = null)
        {
            InitializeComponent();
            IsFail = isFail;
            AuthType = authType;
            SuccessSentence = successSentence;
            Func = function;
            IsFromMobile = isFromMobile;
            IconString = iconString;
            UpdateViews();
        }

        /// <summary>
        /// Returning true stops the platform from popping the page itself; BackPressed chooses
        /// where to go instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackPressed();
            return true;
        }

        /// <summary>
        /// async void so it can run from event handlers and the countdown; any exception from the
        /// callback or navigation is swallowed.
        /// </summary>
        private async void BackPressed()
        {
            try
            {
                // Cancel first so a pending countdown tick cannot call BackPressed again after
                // navigation has started.
                GoingBackCancellation.Cancel();
                if (Func != null)
                {
                    // A supplied callback fully replaces the default pop to root.
                    await Func();
                    return;
                }
                await Shell.Current.Navigation.PopToRootAsync();
            }
            catch (Exception)
            {
            }
        }

        private void UpdateViews()
        {
            sentenceSmallLabel.IsVisible = false;
            authImage.TextColor = Color.White;
            authImage.FontSize = 130;
            TitleLabel.Text = "Success";
            authImage.Text = "\ue86c";
            var IsTwoFactor = AuthType == AuthTypes.twoFactor || AuthType == AuthTypes.authorization;
            if (IsFail)
            {
                TitleLabel.Text = "Denial";
                authImage.Text = "\ue612";
            }
            // Login wins even when IsFail is set; a failed authorization gets the denial text;
            // other two-factor cases say sent. Any other type keeps the label's existing text.
            if (AuthType == AuthTypes.login)
            {
                sentenceSmallLabel.IsVisible = true;
                sentenceLabel.Text = "Your login is authenticated";
                sentenceSmallLabel.Text = "Please follow the instructions on the app/website";
            }
            else if (AuthType == AuthTypes.authorization && IsFail)
            {
                sentenceLabel.Text = "Authorization DENIED";
            }
            else if (IsTwoFactor)
            {
                sentenceLabel.Text = "Authorization Sent";
            }
            backHomeButton.Text = "Back Home";
            // A custom sentence overrides whatever text was chosen above.
            if (SuccessSentence != null)
            {
                sentenceLabel.Text = SuccessSentence;
                backHomeButton.Text = "Back to Settings";
            }
            if (IconString != null)
            {
                authImage.Text = IconString;
            }
            if (ApiTemp.IsRecovery)
            {
                // Cleared at once so only this page reacts to the recovery flag.
                ApiTemp.IsRecovery = false;
                backHomeButton.Text = "Dismiss";
                backHomeButton.Clicked += async (sender, e) =>
                {
                    await Shell.Current.Navigation.PopModalAsync();
                    await Shell.Current.Navigation.PopToRootAsync();
                };
            }
            else
            {
                backHomeButton.Clicked += (sender, e) =>
                {
                    BackPressed();
                };
            }
            backHomeButton.Margin = new Thickness(30, 15, 30, 4);
            backHomeButton.WidthRequest = DorsaZaUtils.ScreenWidth - 60;
            backHomeButton.HeightRequest = 50;
            backHomeButton.BackgroundColor = Color.FromHex("#3EBAB6");
            sentenceLabel.FontSize = 26;
            TriggerGoBack();
        }

        private void TriggerGoBack()
        {
            if (IsFromMobile)
            {
                goingBackLabel.IsVisible = false;
                return;
            }
            // Each call schedules a single one-second tick; the continuation calls TriggerGoBack
            // again to form the loop.
            Task.Delay(1000, GoingBackCancellation.Token).ContinueWith((x) =>
            {
                // Once the token is cancelled the delay ends cancelled and the chain stops here.
                if (x.IsCanceled)
                {
                    return;
                }
                // The continuation may run off the UI thread, so label and navigation work is
                // marshalled back.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.GoingBackSec -= 1;
                    goingBackLabel.Text = "Returning automatically in " + this.GoingBackSec;
                    if (GoingBackSec < 1)
                    {
                        BackPressed();
                        return;
                    }
                    TriggerGoBack();
                });
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs on every size allocation, so the frame animation restarts on each layout pass.
            AnimateCircle();
        }

        private void AnimateCircle()
        {
            // Grows the frame to a square as wide as the screen over 350 ms.
            Rectangle bounds = new Rectangle(0, 0, DorsaZaUtils.ScreenWidth, DorsaZaUtils.ScreenWidth);
            imageFrame.BackgroundColor = Color.FromHex("#3EBAB6");
            imageFrame.LayoutTo(bounds, 350);

        }

    }
}
