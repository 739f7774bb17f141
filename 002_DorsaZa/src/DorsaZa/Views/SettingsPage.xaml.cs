/*
 * Shows the app's version and build, and on a row tap creates a page from the row's redirect name
 * and pushes it onto the Shell navigation stack. If that fails, an error dialog appears instead.
 */
using System;
using WelraTix.DorsaZa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelraTix.DorsaZa.Base;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;

namespace WelraTix.DorsaZa.Views
{
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because SettingsList exists only once the XAML is
            // loaded.
            ViewSetup();
            SetBuildNumber();
        }

        private void ViewSetup()
        {
            SettingsList.ItemTapped += SettingsList_Clicked;
        }

        private void SetBuildNumber()
        {
            var version = VersionTracking.CurrentVersion;
            var build = VersionTracking.CurrentBuild;

            BuildNumberLabel.Text = $"Version: {version} Build: {build}";
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();
            Title = "Settings";

        }
        async void SettingsList_Clicked(System.Object sender, System.EventArgs e)
        {

            var list = (ListView)sender;
            var selectedItem = (SettingsViewModel)list.SelectedItem;
            // selectedItem already holds the row, so clearing the selection only removes the
            // highlight.
            list.SelectedItem = null;

            try
            {
                // For example, redirectTo "AboutPage" becomes "WelraTix.DorsaZa.Views.AboutPage,
                // WelraTix". An unknown name makes GetType return null, and CreateInstance then
                // throws into the catch below.
                var redirectTo = Activator.CreateInstance(Type.GetType($"WelraTix.DorsaZa.Views.{selectedItem.redirectTo}, WelraTix")) as ContentPage;
                // OnAppearing sets the title back to "Settings" when this page shows again.
                this.Title = "";
                await Shell.Current.Navigation.PushAsync(redirectTo);
            }
            catch (Exception)
            {

                DorsaZaUtils.ShowError("Whoops", "We are building this section. It will be done for the final release.");
            }

        }
    }
}
