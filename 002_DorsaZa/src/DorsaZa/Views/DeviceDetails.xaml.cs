/*
 * Shows an authorized device's model and lets the user wipe and delete it: the button handler
 * confirms, calls the API, and on a processed response refreshes the user data and navigates back,
 * otherwise alerting with the returned error.
 */
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelraTix.DorsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceDetails : ContentPage
    {
        AuthDeviceInfo AuthDeviceInfo;
        public DeviceDetails(AuthDeviceInfo authDeviceInfo)
        {
            InitializeComponent();

            AuthDeviceInfo = authDeviceInfo;
            DeviceLabel.Text = authDeviceInfo.model;

            BtnDeleteDevice.Clicked += BtnDeleteDevice_Clicked;
        }

        private async void BtnDeleteDevice_Clicked(object sender, EventArgs e)
        {
            // Keeps the button disabled through the confirmation and API call, so a second delete
            // can't start while one is pending.
            EnableButtons(false);

            var action = await DisplayActionSheet("Confirm WIPE and DELETE?",
                 "No, Cancel",
                 "Yes, Wipe and Delete it");
            // Any other result, such as cancelling or dismissing the sheet, re-enables the button
            // and returns without calling the API.
            if (action != "Yes, Wipe and Delete it")
            {
                EnableButtons(true);
                return;
            }
     
            var response = await ApiCaller.Instance.CallDeleteDevice(AuthDeviceInfo);
            // A null response counts as failure, and the alert then adds no error text.
            if (response != null && response.processed)
            {
                // refresh the device list
                await DorsaZaUtils.GetUpdatedDorsaZaUser();

                await Shell.Current.GoToAsync("..");
            } 
            else
            {
                await DisplayAlert("OOps", "Something went wrong. " + response?.error, "OK");
            }

            EnableButtons(true);
        }

        void EnableButtons(bool enable)
        {
            BtnDeleteDevice.IsEnabled = enable;
            BtnDeleteDevice.BackgroundColor = enable ? Color.Red : Color.LightGray;
        }
    }
}
