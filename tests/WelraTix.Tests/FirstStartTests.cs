/*
 * Covers the first-start choice on a new phone. A Start Fresh fails while the backend is
 * unreachable. A later one succeeds, storing keys and registering the device. A third, from
 * Settings, is first dismissed and then confirmed, which replaces the login.
 */
using System.Linq;
using System.Threading.Tasks;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace WelraTix.Tests
{
    public class FirstStartTests : PhoneFixture
    {
        [Fact]
        public async Task FirstStartThenStartFreshFromSettings()
        {
            Assert.Contains("Start Fresh - New Account", await WaitForScreen("=== Please Select [RecoverResetAccount]"));

            // the server can't be reached: the wipe fails, the error shows and the choices come back
            System.Environment.SetEnvironmentVariable("FIREBASE_BACKEND_URL", "http://127.0.0.1:1/");
            await TapRow("ChoiceList", "Start Fresh - New Account");
            await WaitForPrompt("Whoops");
            Assert.False(RecoverResetAccount.IsProcessingRecover);
            // The real backend address is put back so the next Start Fresh can reach it.
            System.Environment.SetEnvironmentVariable("FIREBASE_BACKEND_URL", BackendUrl);

            await StartFresh();
            Assert.Contains("[Scan to Start]", await Screen());
            string login = await SecureStorage.GetAsync("login");
            string device = await SecureStorage.GetAsync("deviceKey");
            Assert.StartsWith("<RSAKeyValue>", await SecureStorage.GetAsync("RSAPrivateXMLKey"));
            Assert.Contains(ApiState.CurrentAuthUserInfo.devices, d => d.deviceID == device);

            await UI(() => Shell.Current.GoToAsync("//Settings"));
            await TapRow("SettingsList", "Recover / Reset account");
            await WaitForPage<RecoverResetAccount>();
            // With Dismiss set, the confirmation question gets no answer, so nothing starts
            // processing. Clearing it lets the default reply, the first choice, answer it.
            Dismiss = true;
            await TapRow("ChoiceList", "Start Fresh - New Account");
            Assert.False(RecoverResetAccount.IsProcessingRecover);
            Dismiss = false;
            await TapRow("ChoiceList", "Start Fresh - New Account");
            await WaitForScreen("Setup Completed");
            Assert.Contains(Prompts, p => p.StartsWith("Confirm Start Fresh?"));
            // A confirmed Start Fresh leaves a new login and exactly one device, whose id is this
            // phone's stored device key.
            Assert.NotEqual(login, await SecureStorage.GetAsync("login"));
            Assert.Equal(await SecureStorage.GetAsync("deviceKey"), ApiState.CurrentAuthUserInfo.devices.Single().deviceID);
        }
    }
}
