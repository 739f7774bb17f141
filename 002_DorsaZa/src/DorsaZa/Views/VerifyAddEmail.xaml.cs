/*
 * Takes the confirmation code the user typed for an email address and sends it either as an
 * account recovery or as an email verification, chosen by the shared ApiTemp.IsRecovery flag. The
 * constructor lowercases the email and attaches the button handler, and OnAppearing re-enables the
 * button. The click handler fills the passed-in response object with the code, encrypted email and
 * email hash before calling the API. After a verified email in the auth-screen flow, it also
 * authorizes a pending login from ApiTemp.AuthUrl and ApiTemp.IsFroMobile, then pushes a success
 * page.
 */
using System;
using System.Threading.Tasks;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelraTix.DorsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifyAddEmail : ContentPage
    {
        private ResponseEmailObject EmailObject { get; set; }
        private string Email { get; set; }

        public VerifyAddEmail(ResponseEmailObject emailObj, string email)
        {
            InitializeComponent();
            EmailObject = emailObj;
            Email = email.ToLower();
            lbEmailToVerify.Text = Email;
            SetupView();
        }

        private void SetupView()
        {
            BtnProcessEmailVerification.Clicked += BtnProcessEmailVerificationon_ClickedAsync;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Restores the button when the user comes back to this page after a request had
            // disabled it.
            EnableButtons(true);
        }

        private void EnableButtons(bool enable)
        {
            BtnProcessEmailVerification.IsEnabled = enable;
            BtnProcessEmailVerification.BackgroundColor = enable ? Color.FromHex("#3EBAB6") : Color.LightGray;
        }

        private async void BtnProcessEmailVerificationon_ClickedAsync(object sender, EventArgs e)
        {
            var code = edtCodeConfirmation.Text;
            // A null or empty code skips every API call and only shows the alert in the else
            // branch.
            if (!string.IsNullOrEmpty(code))
            {
                // Disabling before the awaits stops repeated taps from sending duplicate requests
                // while one is pending.
                EnableButtons(false);
                EmailObject.code = code;
                EmailObject.encryptedMail = await DorsaZaUtils.EncryptText(Email);
                EmailObject.hashedEmail = DorsaZaUtils.HashText(Email);

                // A processed recovery response leaves the button disabled and performs no
                // navigation in this handler.
                if (ApiTemp.IsRecovery)
                {
                    var resp = await ApiCaller.Instance.CallRecoverFromUserEmail(EmailObject);
                    if (resp == null || !resp.processed)
                    {
                        try
                        {
                            EnableButtons(true);
                            // When resp is null, resp?.error yields null, so the message ends
                            // after "Something went wrong. ".
                            await DisplayAlert("OOps", "Something went wrong. " + resp?.error, "OK");
                        }
                        catch (Exception) { EnableButtons(true); }
                    }
                }
                else
                {
                    var resp = await ApiCaller.Instance.CallVerifyEmailCode(EmailObject);
                    if (resp != null && resp.processed)
                    {
                        // The user data is refreshed before any navigation so later pages see the
                        // newly added email.
                        await DorsaZaUtils.GetUpdatedDorsaZaUser();
                        if (ApiTemp.IsFromAuthScreen)
                        {
                            var requestObj = new RequestAuthObject();
                            requestObj.url = ApiTemp.AuthUrl;
                            requestObj.isMobile = ApiTemp.IsFroMobile;
                            requestObj.denyAuthorize = false;
                            ResponseAuthObject responseObj = null;
                            try
                            {
                                responseObj = await ApiCaller.Instance.CallAuthorizeUserLogin(requestObj);
                            }
                            catch (Exception ex)
                            {
                                DorsaZaUtils.ShowError("Whoops", ex.Message);
                                EnableButtons(true);
                                return;
                            }
                            // The pending URL is cleared once the call returns without an
                            // exception, even if the response is null, so the same authorization
                            // is not sent again.
                            ApiTemp.AuthUrl = null;

                            if (responseObj == null)
                            {
                                EnableButtons(true);
                                DorsaZaUtils.log.Error("SendAuthorizationWe could not process the request. Please try again");
                                await Shell.Current.Navigation.PopToRootAsync();
                                return;
                            }
                            var authorized = responseObj.authorized;
                            if (authorized && responseObj.mobileRedirUrl != null)
                            {
                                // The browser launch waits one second on a continuation and is
                                // marshalled back to the main thread; it is not awaited, so the
                                // success page push below runs at once.
                                Task.Delay(1000).ContinueWith(x => MainThread.BeginInvokeOnMainThread(async () =>
                                {
                                    try { await Browser.OpenAsync(responseObj.mobileRedirUrl, BrowserLaunchMode.External); }
                                    catch (Exception) { DorsaZaUtils.ShowError("Whoops", "Something strange happened when I tried to launch the URL"); }
                                }));
                            }
                            await Shell.Current.Navigation.PushAsync(new SuccessPage(false, AuthTypes.session, "Email Added", null, ApiTemp.IsFroMobile, null));
                            // Reset only after the value is passed to SuccessPage, so the next
                            // flow starts from false.
                            ApiTemp.IsFroMobile = false;
                        }
                        else
                        {
                            await Shell.Current.Navigation.PushAsync(new SuccessPage(false, AuthTypes.session, "Email Added", null, ApiTemp.IsFroMobile, null));
                            ApiTemp.IsFroMobile = false;
                        }
                    }
                    else
                    {
                        try
                        {
                            EnableButtons(true);
                            await DisplayAlert("OOps", "Something went wrong. " + resp?.error, "OK");
                        }
                        catch (Exception) { EnableButtons(true); }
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
