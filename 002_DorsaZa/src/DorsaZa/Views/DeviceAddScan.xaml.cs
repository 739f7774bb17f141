/*
 * Scans a barcode with the ZXing mobile scanner, accepts only text that starts with the ApiCaller
 * import prefix, and sends it to the API to add a device. On success it refreshes the stored user
 * and pushes a success page. On failure it shows an error and navigates back. The scan button is
 * disabled while the request runs.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using WelraTix.DorsaZa.Models;
using WelraTix.DorsaZa.Base;

namespace WelraTix.DorsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceAddScan : ContentPage
    {
        public DeviceAddScan()
        {
            InitializeComponent();
            scanButton.Clicked += ScanButton_Clicked;
        }

        private async void ScanButton_Clicked(object sender, EventArgs e)
        {
            ZXing.Mobile.MobileBarcodeScanner scanner = new ZXing.Mobile.MobileBarcodeScanner();
            // A null result, as from a cancelled scan, does nothing.
            var result = await scanner.Scan();
            if (result != null)
            {
                CheckCode(result.Text);
            }
        }

        private async void CheckCode(string code)
        {
            // Rejects foreign codes before any network call.
            if (!code.StartsWith(ApiCaller.DEFAULT_IMPORT))
            {
                DorsaZaUtils.ShowError("Whoops", "This code is not valid for this app for import");
                return;
            }

            // Blocks a second scan and submit while the request is pending.
            EnableButtons(false);
            StandardResponse response = await ApiCaller.Instance.CallSendImportDetails(code);
            if (response != null && response.processed)
            {
                // The title is cleared before pushing; OnAppearing restores it when the user
                // returns.
                Title = "";
                await DorsaZaUtils.GetUpdatedDorsaZaUser();
                await Shell.Current.Navigation.PushAsync(new SuccessPage(false, AuthTypes.twoFactor,
                    "The device was successfully added to your account.", null));
            }
            else
            {
                DorsaZaUtils.ShowError("Something went wrong", "Maybe the generated code has expired. Please try again.");
                // In Shell, ".." navigates back one level.
                await Shell.Current.GoToAsync("..");
                return;
            }

            EnableButtons(true);
        }

        private void EnableButtons(bool enable)
        {
            scanButton.IsEnabled = enable;
            scanButton.BackgroundColor = enable ? Color.FromHex("#3EBAB6") : Color.LightGray;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Title = "Add a New Device";
        }
    }
}
