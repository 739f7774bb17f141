/*
 * Lets the user change the stored device-security requirement only after device authentication
 * succeeds; a failed check or an exception puts the switch back to the stored value.
 */
using System;
using WelraTix.DorsaZa.Base;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace WelraTix.DorsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceSecurity : ContentPage
    {


        public DeviceSecurity()
        {
            InitializeComponent();
            // The initial value is set before the handler is attached, so opening the page does
            // not trigger an authentication prompt.
            securitySwitch.IsToggled = ApiSettings.RequireDeviceSecurity;
            securitySwitch.Toggled += SecuritySwitch_Toggled;
        }

        /// <summary>
        /// Set just before the handler reverts the switch itself, so the Toggled event raised by
        /// that revert is skipped instead of prompting again.
        /// </summary>
        bool AutoChange = false;

        private async void SecuritySwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if(AutoChange)
            {
                AutoChange = false;
                return;
            }

            try
            {
                var dialogConfig = new AuthenticationRequestConfiguration("Authentication Required", "Please verify your identity.");
                var result = await CrossFingerprint.Current.AuthenticateAsync(dialogConfig);
                if (result.Authenticated)
                {
                    ApiSettings.RequireDeviceSecurity = ((Switch)sender).IsToggled;
                }
                else
                {
                    AutoChange = true;
                    securitySwitch.IsToggled = ApiSettings.RequireDeviceSecurity;
                }
            }
            catch(Exception)
            {
                AutoChange = true;
                securitySwitch.IsToggled = ApiSettings.RequireDeviceSecurity;
                DorsaZaUtils.ShowError("Not Allowed", "Please try again.");
            }
        }

    }
}
