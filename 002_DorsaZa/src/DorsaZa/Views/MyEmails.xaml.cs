/*
 * Page listing the user's emails from ApiState.CurrentAuthUserInfo, decrypted with the stored key
 * and rebuilt each time the page appears. Each row is three strings: the address, a recovery label
 * and a flag; when no email loads, a single placeholder row flagged "false" is shown.
 */
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelraTix.DorsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyEmails : ContentPage
    {
        List<EmailInfo> Emails = new List<EmailInfo>();

        public MyEmails()
        {
            InitializeComponent();
            BtnAddEmail.Clicked += BtnAddEmail_Clicked;
            MyEmailsList.ItemTapped += MyEmailsList_ItemTapped;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Title = "My Emails";
            AddMyEmailsToList();
        }

        async void MyEmailsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // Emails and the rows share one order, so the index picks the tapped EmailInfo; the
            // placeholder row has index 0 against an empty Emails and is ignored.
            if (e.ItemIndex >= Emails.Count) return;

            Title = "";
            await Shell.Current.Navigation.PushAsync(new EmailDetails(Emails[e.ItemIndex]));
        }

        async void BtnAddEmail_Clicked(object sender, EventArgs e)
        {
            Title = "";
            // Clearing AuthUrl makes ApiTemp.IsFromAuthScreen false for the add page.
            ApiTemp.AuthUrl = null;
            await Shell.Current.Navigation.PushAsync(new EmailAdd());
        }

        async void AddMyEmailsToList()
        {
            var cols = new List<IList<string>>();
            Emails = new List<EmailInfo>();

            // Any failure, such as missing user info or a decrypt error, ends the loop silently;
            // rows added before it stay.
            try
            {
                foreach (var row in ApiState.CurrentAuthUserInfo.emails)
                {
                    var emailText = await DorsaZaUtils.DecryptText(row.encryptedEmail);
                    cols.Add(new List<string> { emailText, row.isRecovery ? "Recovery email" : "", "true" });
                    Emails.Add(row);
                }
            }
            catch (Exception) { }

            if (cols.Count <= 0)
            {
                cols.Add(new List<string> { "No email registered", "", "false" });
            }
            MyEmailsList.ItemsSource = cols;
        }
    }
}
