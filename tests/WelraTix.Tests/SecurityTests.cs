/*
 * Exercises two security settings on a fresh device. With login verification off, a scanned login
 * completes without an Accept step. Device security only switches on after a fingerprint check
 * passes, and it then locks the app on resume until the check passes again.
 */
using System.Threading.Tasks;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xunit;

namespace WelraTix.Tests
{
    public class SecurityTests : PhoneFixture
    {
        [Fact]
        public async Task LoginVerificationOffSendsAtOnce()
        {
            await StartFresh();
            await UI(() => Shell.Current.GoToAsync("//Settings"));
            await TapRow("SettingsList", "Login verification");
            Assert.Contains("Switch loginSwitch: on", await WaitForScreen("Enable Login Verification"));
            await Toggle("loginSwitch", false);
            Assert.False(ApiSettings.RequireLoginVerification);

            await UI(() => Shell.Current.GoToAsync("//Authenticate"));
            var login = await Request(new { type = "login", application = "Sample One" });
            await Scan((string)login["url"]);
            await WaitForScreen("Your login is authenticated");
            Assert.Equal("fullfilled", await RequestState((string)login["id"]));
        }

        [Fact]
        public async Task DeviceSecurityNeedsFingerprintAndLocksOnResume()
        {
            await StartFresh();
            await UI(() => Shell.Current.GoToAsync("//Settings"));
            await TapRow("SettingsList", "Device security");
            await WaitForPage<DeviceSecurity>();
            // Fingerprint questions get a wrong answer and other questions fall back to the
            // default reply, so the switch flips back off.
            OnPrompt = (question, choices) => question.StartsWith("Fingerprint") ? "Wrong finger" : null;
            await Toggle("securitySwitch", true);
            Assert.Contains("Switch securitySwitch: off", await Screen());
            Assert.False(ApiSettings.RequireDeviceSecurity);

            OnPrompt = null;
            await Toggle("securitySwitch", true);
            Assert.True(ApiSettings.RequireDeviceSecurity);

            OnPrompt = (question, choices) => question.StartsWith("Fingerprint") ? "Wrong finger" : null;
            // Prompts is cleared so WaitForPrompt sees only the fingerprint question raised after
            // the resume.
            Prompts.Clear();
            await ConsolePhone.ResumeAsync();
            await WaitForPage<LockPage>();
            await WaitForPrompt("Fingerprint");
            Assert.IsType<LockPage>(await UI(() => ConsolePhone.CurrentPage));
            OnPrompt = null;
            // With the default first choice answering the fingerprint question, unlocking returns
            // to the DeviceSecurity page.
            await Tap("unlockButton");
            Assert.IsType<DeviceSecurity>(await UI(() => ConsolePhone.CurrentPage));
        }
    }
}
