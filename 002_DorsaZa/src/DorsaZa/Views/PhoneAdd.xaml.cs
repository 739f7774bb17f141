/*
 * Collects a phone number, asks the API to send a confirmation SMS to it, and on a non-null result
 * opens PhoneVerify with that result and the number. The send button stays disabled while the call
 * runs and after a successful push.
 */
using WelraTix.DorsaZa.Base;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelraTix.DorsaZa.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PhoneAdd : ContentPage
	{
		public PhoneAdd()
		{
			InitializeComponent();
			SetupView();
		}

        protected override void OnAppearing()
        {
			base.OnAppearing();
			Title = "Add Phone #";
			// A successful send leaves the button disabled, so coming back to this page turns it
			// on again.
			EnableButtons(true);
        }


        private void SetupView()
		{
			BtnSendPhoneVerification.Clicked += BtnSendPhoneVerification_Clicked;
		}

		void EnableButtons(bool enable)
        {
			BtnSendPhoneVerification.IsEnabled = enable;
			BtnSendPhoneVerification.BackgroundColor = enable ? Color.FromHex("#3EBAB6") : Color.LightGray;
		}
		private async void BtnSendPhoneVerification_Clicked(object sender, EventArgs e)
		{
			// An empty entry does nothing and shows no alert.
			if (string.IsNullOrEmpty(edtConfirmationPhone.Text)) return;
			try
			{
				EnableButtons(false);
				var result = await ApiCaller.Instance.CallSendConfirmationSMS(edtConfirmationPhone.Text);
				if(result != null)
                {
					Title = "";
					await Shell.Current.Navigation.PushAsync(new PhoneVerify(result,edtConfirmationPhone.Text));

				}
				else
				{
					// A null result counts as failure, so the user can retry.
					EnableButtons(true);
					await DisplayAlert("OOps", "Something went wrong. Please double check your email and try again.", "OK");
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
