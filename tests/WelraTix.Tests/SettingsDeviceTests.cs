/*
 * Adds a second phone's device to this account from Settings, then deletes it. The second phone,
 * in its own data folder, makes an import code that is left in Camera for the add-device scan. The
 * deletion is first dismissed, which keeps both devices, and then confirmed. The second phone is
 * then polled in its own folder until it holds a new login and a single device of its own.
 */
using System.Linq;
using System.Threading.Tasks;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xunit;

namespace WelraTix.Tests
{
    public class SettingsDeviceTests : SettingsFixture
    {
        [Fact]
        public async Task AddAnotherDeviceThenWipeAndDeleteIt()
        {
            await StartFresh();
            string otherLogin = null;
            string other = await AsPhone(null, async () =>
            {
                await DorsaZaUtils.WipeUserDevice();
                otherLogin = await SecureStorage.GetAsync("login");
                var code = await ApiCaller.Instance.CallCreateDeviceCodeForImport();
                // Camera is set during the other phone's run, and this phone's add-device scan
                // later answers its camera question with this key|device id code.
                Camera = code.importKey + "|" + code.deviceID;
            });
            // Runs after AsPhone has switched back, so this phone's user is refreshed before the
            // devices list opens.
            await Device.InvokeOnMainThreadAsync(DorsaZaUtils.GetUpdatedDorsaZaUser);

            await OpenSettings("My devices");
            await WaitForScreen("This device");
            await Tap("BtnAddNewDevice");
            await WaitForPage<DeviceAddScan>();
            await Tap("scanButton");
            await WaitForScreen("The device was successfully added to your account.");
            await Tap("backHomeButton");

            await OpenSettings("My devices");
            await WaitForScreen("Another device");
            Assert.Equal(2, ApiState.CurrentAuthUserInfo.devices.Count);
            await TapItem("MyDevicesList", "Another device");
            await WaitForPage<DeviceDetails>();
            // the confirmation dismissed without a choice keeps the device
            Dismiss = true;
            await Tap("BtnDeleteDevice");
            // The delete button is enabled again once the dismissed question has been handled.
            await WaitFor(() => ConsolePhone.CurrentPage.FindByName<Button>("BtnDeleteDevice").IsEnabled, "button enabled");
            Assert.Equal(2, ApiState.CurrentAuthUserInfo.devices.Count);
            Dismiss = false;
            await Tap("BtnDeleteDevice");
            await WaitForPage<MyDevices>();
            Assert.DoesNotContain("Another device", await WaitForScreen("This device"));
            Assert.Contains(Prompts, p => p == "Confirm WIPE and DELETE?");

            // the other phone gets callWipeDevice: it starts afresh with a new account
            await AsPhone(other, () => WaitFor(() => SecureStorage.GetAsync("login").Result is string login && login != otherLogin
                && ApiState.CurrentAuthUserInfo?.devices.Single().deviceID == SecureStorage.GetAsync("deviceKey").Result, "the other phone wiped"));
        }
    }
}
