/*
 * Page that shows a decrypted email address and, when the button is pressed, sends it to the
 * server as a recovery email. On success it refreshes ApiState's user info and pushes a
 * SuccessPage. On failure it re-enables the button and shows the server's error text, which is
 * empty if there was no response.
 */
using System;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelraTix.DorsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddRecoverEmail : ContentPage
    {
        ResponseEmailObject EmailObject;

        public AddRecoverEmail(ResponseEmailObject emailObj, bool isRegistered)
        {
            InitializeComponent();
            EmailObject = emailObj;
            SetupView();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Title = "Recovery Email";
            EnableButtons(true);
        }

        async void SetupView()
        {
            BtnSetRecoveryEmail.Clicked += BtnSetRecoveryEmail_Clicked;
            // SetupView runs as async void from the constructor, so the label fills after
            // construction returns, and a decryption exception never reaches the code that created
            // the page.
            lbRecoverEmail.Text = await DorsaZaUtils.DecryptText(EmailObject.encryptedMail);
        }

        void EnableButtons(bool enable)
        {
            BtnSetRecoveryEmail.IsEnabled = enable;
            BtnSetRecoveryEmail.BackgroundColor = enable ? Color.FromHex("#3EBAB6") : Color.LightGray;
        }

        async void BtnSetRecoveryEmail_Clicked(object sender, EventArgs e)
        {
            EnableButtons(false);
            var res = await ApiCaller.Instance.CallAddRecoveryEmail(EmailObject);
            if (res != null && res.processed)
            {
                await DorsaZaUtils.GetUpdatedDorsaZaUser();
                Title = "";
                await Shell.Current.Navigation.PushAsync(new SuccessPage(false, AuthTypes.session, "Recovery email set"));
            }
            else
            {
                EnableButtons(true);
                await DisplayAlert("OOps", "Something went wrong. " + res?.error, "OK");
            }
        }
    }
}
