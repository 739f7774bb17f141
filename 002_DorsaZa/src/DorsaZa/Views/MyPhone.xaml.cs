/*
 * Shows the signed-in user's phone numbers from ApiState.CurrentAuthUserInfo.phones, with one
 * button that deletes the first registered phone or opens PhoneAdd when there is none. SetupView
 * fills the list and sets the button's mode from the phone count. Deleting asks for confirmation,
 * sends a hash of the decrypted phone, then refreshes the user data and reruns SetupView. The
 * button is disabled while either action runs.
 */
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelraTix.DorsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPhone : ContentPage
    {
        public MyPhone()
        {
            InitializeComponent();
            BtnAddPhone.Clicked += BtnAddPhone_onClicked;

            SetupView();
            MyPhoneList.ItemTapped += MyPhoneList_ItemTapped;
        }

        void MyPhoneList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void SetupView()
        {
            AddMyPhoneToList();

            // Any registered phone at all puts the button into delete mode.
            if (ApiState.CurrentAuthUserInfo.phones.Count > 0)
            {
                if (!DorsaZaUtils.IsAndroid)
                    BtnImageSource.Glyph = "\uE872";

                BtnAddPhone.BackgroundColor = Color.Red;
                BtnAddPhone.Text = "Delete Phone #";
            }
            else
            {
                if (!DorsaZaUtils.IsAndroid)
                    BtnImageSource.Glyph = "\uE145";

                BtnAddPhone.Text = "Add New Phone #";
                BtnAddPhone.BackgroundColor = Color.FromHex("#3EBAB6");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Title = "My Phone #";
        }

        void EnableButtons(bool enable)
        {
            BtnAddPhone.IsEnabled = enable;
            // The enabled colour must match SetupView's mode colour, so re-enabling restores red
            // in delete mode and the add colour otherwise.
            BtnAddPhone.BackgroundColor = enable ? (ApiState.CurrentAuthUserInfo.phones.Count > 0 ? Color.Red : Color.FromHex("#3EBAB6")) : Color.LightGray;
        }

        async void BtnAddPhone_onClicked(object sender, EventArgs e)
        {
            if (ApiState.CurrentAuthUserInfo.phones.Count > 0)
            {
                EnableButtons(false);
                await DeletePhone();
                EnableButtons(true);
                return;
            }

            EnableButtons(false);
            // The title is cleared before pushing PhoneAdd and set again by OnAppearing when this
            // page shows.
            Title = "";

            await Shell.Current.Navigation.PushAsync(new PhoneAdd());

            EnableButtons(true);
        }

        /// <summary>
        /// As async void, the constructor does not wait for this, so ItemsSource is set only after
        /// every decrypt finishes.
        /// </summary>
        async void AddMyPhoneToList()
        {
            var cols = new List<IList<string>>();

            try
            {
                foreach (var row in ApiState.CurrentAuthUserInfo.phones)
                {
                    // A failed decrypt ends the loop, but the rows already decrypted are still
                    // shown.
                    var phoneText = await DorsaZaUtils.DecryptText(row.encryptedPhone);
                    cols.Add(new List<string> { phoneText, "false", "true" });
                }
            }
            catch (Exception) { }

            if (cols.Count <= 0)
            {
                cols.Add(new List<string> { "No phone registered", "false", "false" });
            }
            MyPhoneList.ItemsSource = cols;
        }

        async Task DeletePhone()
        {
            var result = await DisplayActionSheet("Confirm DELETE?", "No, Cancel", "Yes, delete it");

            // Dismissing the sheet also yields something other than the delete text, so it counts
            // as a cancel.
            if (result != "Yes, delete it")
            {
                EnableButtons(true);
                return;
            }

            var request = new ResponsePhoneObject();
            var phoneToDelete = await DorsaZaUtils.DecryptText(ApiState.CurrentAuthUserInfo.phones.FirstOrDefault().encryptedPhone);
            // The server is sent a hash of the plaintext phone, not the stored encrypted value.
            request.hashedPhone = DorsaZaUtils.HashText(phoneToDelete);
            var res = await ApiCaller.Instance.CallDeletePhone(request);

            if (res != null && res.processed)
            {
                // User data is refreshed first so that SetupView sees the new phone count and
                // switches the button to add mode.
                await DorsaZaUtils.GetUpdatedDorsaZaUser();
                SetupView();
            }
            else
            {
                EnableButtons(true);
                await DisplayAlert("OOps", "Something went wrong. " + res?.error, "OK");
            }
        }
    }
}
