/*
 * Provides helpers for Settings tests, plus a test that adds an e-mail, verifies it, marks it as
 * recovery and deletes it. OpenSettings goes to the Settings tab and taps an option. TapItem taps
 * a row of a list whose items are string lists. AsPhone runs work against another data folder. The
 * test tries an empty code, a wrong code and then the right one, and checks the app's user state
 * after each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xunit;

namespace WelraTix.Tests
{
    // Settings pages: rows of string lists, and a second phone (its own data folder) against the same backend.
    public abstract class SettingsFixture : PhoneFixture
    {
        protected static async Task OpenSettings(string option)
        {
            await UI(() => Shell.Current.GoToAsync("//Settings"));
            await WaitForPage<SettingsPage>();
            await TapRow("SettingsList", option);
        }

        protected static Task TapItem(string list, string text)
        {
            return UI(() =>
            {
                var view = ConsolePhone.CurrentPage.FindByName<ListView>(list);
                // A row matches when one of its strings equals text; FindIndex gives -1 when none
                // does.
                view.NotifyRowTapped(view.ItemsSource.Cast<IList<string>>().ToList().FindIndex(row => row.Contains(text)));
            });
        }

        //NOTE: runs work as the phone whose data folder is data (a new one when null), then switches back; returns that folder
        protected static async Task<string> AsPhone(string data, Func<Task> work)
        {
            // The current folder is saved and restored in finally, so a failing work still
            // switches back.
            string mine = Environment.GetEnvironmentVariable("WELRATIX_DATA");
            data ??= Directory.CreateTempSubdirectory("welratix-").FullName;
            Environment.SetEnvironmentVariable("WELRATIX_DATA", data);
            try
            {
                // The Func<Task> overload completes only when the work's own task has finished on
                // the main thread.
                await Device.InvokeOnMainThreadAsync(work);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRATIX_DATA", mine);
            }
            // The folder is returned so a later call can act as the same phone again.
            return data;
        }
    }

    public class SettingsEmailTests : SettingsFixture
    {
        [Fact]
        public async Task AddWithCodeSetAsRecoveryAndDelete()
        {
            await StartFresh();
            var left = await Request(new { type = "2fa", application = "Sample One", question = "Sign in?", email = "ann@mail.example" });
            await Scan((string)left["url"]);
            await WaitForScreen("[Register Email]");
            // Accept is tapped with the e-mail box empty, then deny returns to the scanner and
            // leaves this request open.
            await Tap("acceptButton");
            await Tap("denyButton");
            await WaitForPage<ScanPage>();

            await OpenSettings("My e-mails");
            Assert.Contains("No email registered", await WaitForScreen("Add New Email"));
            await Tap("BtnAddEmail");
            await WaitForPage<EmailAdd>();
            await Type("edtConfirmationEmail", "ann@mail.example");
            await Tap("BtnSendEmailVerification");
            await WaitForPage<VerifyAddEmail>();
            Assert.Contains("ann@mail.example", await Screen());
            string code = await BackendCode("ann@mail.example");

            await Tap("BtnProcessEmailVerification");
            await WaitForPrompt("The CODE cannot be null.");
            // The wrong code always differs from the real one: a printed 483920 makes it type
            // 000000, and only a printed 000000 makes it type 111111.
            await Type("edtCodeConfirmation", code == "000000" ? "111111" : "000000");
            await Tap("BtnProcessEmailVerification");
            await WaitForPrompt("Something went wrong. Invalid code");
            await Type("edtCodeConfirmation", code);
            await Tap("BtnProcessEmailVerification");
            await WaitForScreen("Email Added");
            // Adding the e-mail from Settings does not fulfil the 2fa request left open earlier.
            Assert.Equal("pending", await RequestState((string)left["id"]));
            await Tap("backHomeButton");

            await OpenSettings("My e-mails");
            await WaitForScreen("ann@mail.example");
            await TapItem("MyEmailsList", "ann@mail.example");
            await WaitForScreen("Email Details");
            await UI(() =>
            {
                var label = ConsolePhone.CurrentPage.FindByName<Label>("lbEmailDetail");
                // The detail label has exactly one tap recognizer, and tapping it opens the
                // recovery e-mail page.
                label.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(label);
            });
            await WaitForPage<AddRecoverEmail>();
            await WaitForScreen("ann@mail.example");
            await Tap("BtnSetRecoveryEmail");
            await WaitForScreen("Recovery email set");
            Assert.True(ApiState.CurrentAuthUserInfo.emails.Single().isRecovery);
            await Tap("backHomeButton");

            await OpenSettings("My e-mails");
            await WaitForScreen("Recovery email");
            await TapItem("MyEmailsList", "ann@mail.example");
            await WaitForPage<EmailDetails>();
            await Tap("BtnDeleteEmail");
            await WaitForScreen("Email deleted");
            Assert.Contains(Prompts, p => p == "Confirm DELETE?");
            Assert.Empty(ApiState.CurrentAuthUserInfo.emails);
        }
    }
}
