/*
 * A settings entry that derives from ContentPage rather than BaseViewModel, holds option, image,
 * redirectTo and color properties, and titles itself Settings.
 */
using Xamarin.Forms;

namespace WelraTix.DorsaZa.ViewModels
{
    public class SettingsViewModel : ContentPage
    {
        public string option
        {
            get;
            set;
        }
        public string image
        {
            get;
            set;
        }
        public string redirectTo
        {
            get;
            set;
        }
        public Color color
        {
            get;
            set;
        }
        public SettingsViewModel()
        {
            Title = "Settings";
        }
    }
}
