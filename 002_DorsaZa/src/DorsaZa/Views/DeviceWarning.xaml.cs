/*
 * Shows a warning page with yes and no buttons that run async callbacks supplied by the caller; a
 * missing yes callback makes yes do nothing, and a missing no callback makes no go back one Shell
 * level.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace WelraTix.DorsaZa.Views
{
    public partial class DeviceWarning : ContentPage
    {
        private Func<Task> YesFunc, NoFunc;

        public DeviceWarning(Func<Task> yesFunc, Func<Task> noFunc = null)
        {
            YesFunc = yesFunc;
            NoFunc = noFunc;

            InitializeComponent();
            BtnNo.Clicked += BtnNo_Clicked;
            BtnYes.Clicked += BtnYes_Clicked;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Title = "Warning";
        }

        async void BtnYes_Clicked(object sender, EventArgs e)
        {
            if (YesFunc != null)
            {
                // The title is cleared before the callback runs.
                Title = "";
                await YesFunc();
            }
        }

        async void BtnNo_Clicked(object sender, EventArgs e)
        {
            // The relative route ".." pops back one level.
            if (NoFunc == null) await Shell.Current.GoToAsync("..");
            else await NoFunc();
        }
    }
}
