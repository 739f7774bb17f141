/*
 * Drives the settings UI through adding a phone with a verification code and then deleting it,
 * checking screen text, the page reached and the signed-in user's phone list at each stage. The
 * same BtnAddPhone button adds when no phone is registered and deletes when one is.
 */
using System.Threading.Tasks;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xunit;

namespace WelraTix.Tests
{
    public class SettingsPhoneTests : SettingsFixture
    {
        [Fact]
        public async Task AddWithSmsCodeAndDelete()
        {
            await StartFresh();
            await OpenSettings("My phone #");
            Assert.Contains("No phone registered", await WaitForScreen("Add New Phone #"));
            await Tap("BtnAddPhone");
            await WaitForPage<PhoneAdd>();
            await Type("edtConfirmationPhone", "+1 555 010 0200");
            await Tap("BtnSendPhoneVerification");
            await WaitForPage<PhoneVerify>();
            // The code is read from the backend for the typed number rather than from a received
            // message.
            await Type("edtCodeConfirmation", await BackendCode("+1 555 010 0200"));
            await Tap("BtnProcessPhoneVerification");
            await WaitForScreen("Phone # added");
            await Tap("backHomeButton");

            await WaitForPage<SettingsPage>();
            await OpenSettings("My phone #");
            Assert.Contains("+1 555 010 0200", await WaitForScreen("Delete Phone #"));
            // the confirmation dismissed without a choice keeps the phone
            Dismiss = true;
            await Tap("BtnAddPhone");
            // Waiting until the button is enabled again lets the dismissed prompt finish before
            // the phone list is checked.
            await WaitFor(() => ConsolePhone.CurrentPage.FindByName<Button>("BtnAddPhone").IsEnabled, "button enabled");
            Assert.Single(ApiState.CurrentAuthUserInfo.phones);
            Dismiss = false;
            await Tap("BtnAddPhone");
            Assert.Contains("No phone registered", await WaitForScreen("Add New Phone #"));
            // Prompts records the text of each confirmation shown, so this proves the delete went
            // through the prompt.
            Assert.Contains(Prompts, p => p == "Confirm DELETE?");
            Assert.Empty(ApiState.CurrentAuthUserInfo.phones);
        }
    }
}
