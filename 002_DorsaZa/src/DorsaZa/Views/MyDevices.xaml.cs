/*
 * Shows the signed-in user's devices from the shared auth state and marks the one matching the
 * device key read from secure storage. When the page appears, it checks once a second on the main
 * thread until the device list exists, then builds one row of three strings per device. Tapping
 * any row except this device's opens its detail page, and the add button opens the scan page.
 */
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelraTix.DorsaZa.Views
{
    public partial class MyDevices : ContentPage
    {
        private string MyDeviceID;
        public MyDevices()
        {
            InitializeComponent();
            // Not awaited, so MyDeviceID can still be null when the list is built;
            // AddMyDevicesToList loads it again in that case.
            LoadDevice();
            BtnAddNewDevice.Clicked += BtnAddNewDevice_Clicked;
            MyDevicesList.ItemTapped += MyDevicesList_ItemTappedAsync;
        }
        
        private async Task LoadDevice()
        {
            MyDeviceID = await DorsaZaUtils.GetFromSecureStore("deviceKey");
        }

        private async void MyDevicesList_ItemTappedAsync(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            if (ApiState.CurrentAuthUserInfo.devices.Count >= 1) {
                // Indexes the device list by the tapped row, so rows must stay in the same order
                // as the devices.
                AuthDeviceInfo dev = ApiState.CurrentAuthUserInfo.devices[e.ItemIndex];
                
                if (dev.deviceID == MyDeviceID) return;
                try
                {
                    // The title is cleared before navigating, and OnAppearing sets it back on
                    // return.
                    Title = "";
                    await Navigation.PushAsync(new DeviceDetails(dev));
                } catch (Exception) { 
                }
                
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Title = "My Devices";
            CheckForLoading();
        }

        private void CheckForLoading()
        {
            bool isLoading = ApiState.CurrentAuthUserInfo?.devices == null;
            LoadingScreen.IsVisible = isLoading;
            MyDevicesList.IsVisible = !isLoading;
            BtnAddNewDevice.IsVisible = !isLoading;
            if (isLoading)
            {
                // Runs again after one second and hops back to the main thread because it changes
                // view visibility.
                Task.Delay(1000).ContinueWith(t => MainThread.BeginInvokeOnMainThread(() => {
                    CheckForLoading();
                }));
                return;
            }
            AddMyDevicesToList();
        }

        private async void BtnAddNewDevice_Clicked(object sender, EventArgs e)
        {
            Title = "";
            await Shell.Current.Navigation.PushAsync(new DeviceAddScan());
        }

        private async void AddMyDevicesToList()
        {
            if(MyDeviceID == null)
            {
                await LoadDevice();
            }
            var list = new List<IList<string>>();
            try
            {
                foreach (AuthDeviceInfo device in ApiState.CurrentAuthUserInfo.devices)
                {
                    bool isThisDevice = device.deviceID == MyDeviceID;
                    // Each row holds the model, a label and "False" for this device or "True" for
                    // any other.
                    list.Add(new List<string>() { device.model, isThisDevice ? "This device" : "Another device", isThisDevice ? "False" : "True" });
                }
            } catch (Exception) { }

            MyDevicesList.ItemsSource = list;
        }
    }
}
