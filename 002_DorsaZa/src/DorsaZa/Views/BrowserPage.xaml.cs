/*
 * Wires a button so a tap asks the Shell to navigate to the "Browser" route.
 */
using System;
using Xamarin.Forms;

namespace WelraTix.DorsaZa.Views
{
    public partial class BrowserPage : ContentPage
    {
        public BrowserPage()
        {
            InitializeComponent();
            // Subscribe only after InitializeComponent, which assigns the button field from XAML.
            startBrowsingButton.Clicked += StartBrowsingButton_Clicked;
        }
        async void StartBrowsingButton_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync($"Browser");
        }
    }
}
