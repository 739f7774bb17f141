/*
 * Shows a list of choices; any tap clears the selection and pushes the scanning page onto the
 * Shell navigation stack, and the title is set each time the page appears.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelraTix.DorsaZa.ViewModels;

namespace WelraTix.DorsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceAddChoice : ContentPage
    {
        public DeviceAddChoice()
        {
            InitializeComponent();
            // The handler is attached after InitializeComponent because ChoiceList only exists
            // once the XAML has loaded.
            ChoiceList.ItemTapped += ChoiceList_Clicked;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Title = "Please Select";
        }

        private async Task PushDeviceCodeGen()
        {
            Title = "";
            await Shell.Current.Navigation.PushAsync(new DeviceCodeGen());
        }

        private async void ChoiceList_Clicked(object sender, EventArgs e)
        {
            var view = (ListView)sender;
            var viewModel = (SettingsViewModel)view.SelectedItem;
            // Clearing the selection lets the same row be tapped again and still raise the
            // handler.
            view.SelectedItem = null;
            try 
            { 
                await Shell.Current.Navigation.PushAsync(new DeviceAddScan());
            }
            catch (Exception) { }
        }
    }
}
