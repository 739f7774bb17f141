/*
 * Ties a switch to the stored login-verification setting, loading it on appearing and saving each
 * toggle.
 */
using WelraTix.DorsaZa.Base;
using System;
using Xamarin.Forms;

namespace WelraTix.DorsaZa.Views
{
    public partial class LoginVerification : ContentPage
    {
        public LoginVerification()
        {
            InitializeComponent();
            loginSwitch.Toggled += LoginSwitch_Toggled;
        }

        void LoginSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Any exception from the cast or the setting write is discarded.
            try
            {
                ApiSettings.RequireLoginVerification = (sender as Switch).IsToggled;
            }
            catch (Exception)
            {
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Changing IsToggled here raises Toggled, which writes the same value back to
            // ApiSettings.
            loginSwitch.IsToggled = ApiSettings.RequireLoginVerification;
        }
    }
}
