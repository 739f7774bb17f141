/*
 * Collects an email address, asks the API to send a confirmation email to it, and on a non-null
 * reply pushes a verification page with that reply and the typed address. The send button stays
 * disabled during the request, is re-enabled on failure or exception, and the title depends on a
 * shared recovery flag.
 */
using System;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using Xamarin.Forms;

namespace WelraTix.DorsaZa.Views
{
    public partial class EmailAdd : ContentPage
    {

        public EmailAdd()
        {
            InitializeComponent();
            SetupView();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Read on every appearance, so the title follows the current value of the static
            // recovery flag.
            if (ApiTemp.IsRecovery)
                Title = "Recover using Email";
            else
                Title = "Add New Email";

            // On success the button is left disabled, so this re-enables it when the user comes
            // back from the verification page.
            EnableButtons(true);
        }

        void SetupView()
        {
            BtnSendEmailVerification.Clicked += BtnSendEmailVerification_Clicked;
        }

        void EnableButtons(bool enable)
        {
            BtnSendEmailVerification.IsEnabled = enable;
            BtnSendEmailVerification.BackgroundColor = enable ? Color.FromHex("#3EBAB6") : Color.LightGray;
        }

        async void BtnSendEmailVerification_Clicked(object sender, EventArgs e)
        {
            // Null or empty input does nothing, with no message.
            if (string.IsNullOrEmpty(edtConfirmationEmail.Text))
                return;
            try
            {
                EnableButtons(false);
                // The request uses the lower-cased address, but the next page gets the text as
                // typed.
                var resp = await ApiCaller.Instance.CallSendConfirmationEmail(edtConfirmationEmail.Text.ToLower());
                if(resp != null)
                {
                    // Cleared before navigating; OnAppearing sets it again on return.
                    Title = "";
                    await Shell.Current.Navigation.PushAsync(new VerifyAddEmail(resp, edtConfirmationEmail.Text));
                }
                else
                {
                    // A null response is treated as failure, like an exception.
                    EnableButtons(true);
                    await DisplayAlert("OOps", "Something went wrong. Please double check your email and try again.",
                        "OK");
                }
            }
            catch (Exception ex)
            {
                EnableButtons(true);
                await DisplayAlert("OOps", "Something went wrong. " + ex.Message, "OK");
            }
        }
    }
}
