/*
 * Shows one stored email, decrypting the encrypted address into a label once the page is built.
 * Tapping the email decrypts and hashes it again, then pushes an AddRecoverEmail page with both
 * the encrypted and hashed forms. Deleting asks for confirmation and disables the button while
 * waiting. On success it refreshes the user and pushes a success page; on failure it re-enables
 * the button and shows the error.
 */
using System;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelraTix.DorsaZa.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailDetails : ContentPage {
        EmailInfo Email;

        /// <summary>
        /// SetupView is async void, so the constructor returns before the label text arrives.
        /// </summary>
        public EmailDetails(EmailInfo EmailDetails) {
            InitializeComponent();
            Email = EmailDetails;
            SetupView();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            EnableButtons(true);
            Title = "Email Details";
        }

        void EnableButtons(bool enable) {
            BtnDeleteEmail.IsEnabled = enable;
            BtnDeleteEmail.BackgroundColor = enable ? Color.FromHex("FF0000") : Color.LightGray;
        }

        async void OnEmailTapped(Object sender, EventArgs e) {
            ResponseEmailObject emailObj = new ResponseEmailObject();
            string emailText = await DorsaZaUtils.DecryptText(Email.encryptedEmail);
            emailObj.encryptedMail = Email.encryptedEmail;
            emailObj.hashedEmail = DorsaZaUtils.HashText(emailText);
            Title = "";
            await Shell.Current.Navigation.PushAsync(new AddRecoverEmail(emailObj, true));

        }

        async void SetupView() {
            BtnDeleteEmail.Clicked += BtnDeleteEmail_onClicked;
            lbEmailDetail.Text = await DorsaZaUtils.DecryptText(Email.encryptedEmail);

            EnableButtons(true);
        }

        async void BtnDeleteEmail_onClicked(object sender, EventArgs e) {
            EnableButtons(false);
            string result = await DisplayActionSheet("Confirm DELETE?", "No, Cancel", "Yes, delete it");
            // Any other answer, including the cancel choice or dismissing the sheet, restores the
            // button and stops.
            if (result != "Yes, delete it") {
                EnableButtons(true);
                return;
            }

            ResponseEmailObject EmailObject = new ResponseEmailObject();
            string textEmail = await DorsaZaUtils.DecryptText(Email.encryptedEmail);
            // Only the hash is sent; encryptedMail stays unset here, unlike in OnEmailTapped.
            EmailObject.hashedEmail = DorsaZaUtils.HashText(textEmail);
            var res = await ApiCaller.Instance.CallDeleteEmail(EmailObject);
            if (res != null && res.processed) {
                await DorsaZaUtils.GetUpdatedDorsaZaUser();
                await Shell.Current.Navigation.PushAsync(new SuccessPage(false, AuthTypes.authorization, "Email deleted", null, ApiTemp.IsFroMobile, null));
            }
            else {
                EnableButtons(true);
                // When res is null, ?. yields null and the message is just "Something went wrong.
                // ".
                await DisplayAlert("OOps", "Something went wrong. " + res?.error, "OK");
            }
        }
    }
}
