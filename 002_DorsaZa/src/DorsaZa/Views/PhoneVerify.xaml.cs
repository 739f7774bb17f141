/*
 * Verifies a phone number with the code the user types in. On submit, the handler fills the
 * request object it was given with the code and with an encrypted and a hashed form of the phone.
 * It then sends the object to the API. On success it refreshes the current user and pushes a
 * success page, whose callback pops navigation back to the root. On failure it shows an alert.
 */
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelraTix.DorsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneVerify : ContentPage
    {
        /// <summary>
        /// Passed in from the caller and changed in place on each submit, so any later attempt
        /// reuses the same instance.
        /// </summary>
        ResponsePhoneObject PhoneObject;
        string Phone;

        public PhoneVerify(ResponsePhoneObject phoneObj, string phone)
        {
            InitializeComponent();

            PhoneObject = phoneObj;
            lbPhoneToVerify.Text = phone;
            // Kept apart from the label so the encrypted and hashed values come from the value
            // passed in.
            Phone = phone;
            SetupView();
        }

        void SetupView()
        {
            BtnProcessPhoneVerification.Clicked += BtnProcessPhoneVerificationon_ClickedAsync;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-enables the button whenever the page shows again, such as after returning from
            // the success page.
            EnableButtons(true);
            Title = "Phone # Verification";
        }

        void EnableButtons(bool enable)
        {
            BtnProcessPhoneVerification.IsEnabled = enable;
            BtnProcessPhoneVerification.BackgroundColor = enable ? Color.FromHex("#3EBAB6") : Color.LightGray;
        }

        async Task GoBackToPhoneList()
        {
            await Shell.Current.Navigation.PopToRootAsync();
        }

        async void BtnProcessPhoneVerificationon_ClickedAsync(object sender, System.EventArgs e)
        {
            var codeConfirmation = edtCodeConfirmation.Text;

            if (!string.IsNullOrEmpty(codeConfirmation))
            {
                // Disabled while the awaits run, so a second tap cannot send the same request
                // twice.
                EnableButtons(false);

                PhoneObject.code = codeConfirmation;
                PhoneObject.encryptedPhone = await DorsaZaUtils.EncryptText(Phone);
                PhoneObject.hashedPhone = DorsaZaUtils.HashText(Phone);
                var response = await ApiCaller.Instance.CallVerifySMSCode(PhoneObject);

                // A null response also falls through to the alert, where response?.error adds
                // nothing to the message.
                if (response != null && response.processed)
                {
                    EnableButtons(true);
                    await DorsaZaUtils.GetUpdatedDorsaZaUser();
                    Title = "";
                    // GoBackToPhoneList is handed over as a callback; the page does not call it
                    // itself.
                    await Shell.Current.Navigation.PushAsync(new SuccessPage(false, AuthTypes.session, "Phone # added", GoBackToPhoneList));
                }
                else
                {
                    try
                    {
                        EnableButtons(true);
                        await DisplayAlert("OOps", "Something went wrong. " + response?.error, "OK");
                    }
                    catch (Exception)
                    {
                        EnableButtons(true);
                    }
                }
            }
            else
            {
                await DisplayAlert("OOps", "The CODE cannot be null.", "OK");
            }
        }
    }
}
