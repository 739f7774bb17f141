/*
 * Imports an account onto this phone from a second phone that uses the same backend. The second
 * phone, in its own data folder, registers bob's e-mail with the code the backend printed, and its
 * login and key pair are kept. This phone then shows an import code, and the second phone sends
 * its details for that code. Afterwards this phone holds the same login and keys and lists bob's
 * e-mail.
 */
using System.Threading.Tasks;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace WelraTix.Tests
{
    public class ImportTests : SettingsFixture
    {
        [Fact]
        public async Task ImportCodeScannedByTheAccountsOtherDevice()
        {
            await WaitForPage<RecoverResetAccount>();
            string login = null, key = null, publicKey = null;
            string account = await AsPhone(null, async () =>
            {
                await DorsaZaUtils.WipeUserDevice();
                var sent = await ApiCaller.Instance.CallSendConfirmationEmail("bob@mail.example");
                // The reply of the first call is filled with the printed code and the encrypted
                // and hashed address before it is sent back for verification.
                sent.code = await BackendCode("bob@mail.example");
                sent.encryptedMail = await DorsaZaUtils.EncryptText("bob@mail.example");
                sent.hashedEmail = DorsaZaUtils.HashText("bob@mail.example");
                Assert.True((await ApiCaller.Instance.CallVerifyEmailCode(sent)).processed);
                login = await SecureStorage.GetAsync("login");
                key = await SecureStorage.GetAsync("RSAPrivateXMLKey");
                publicKey = await SecureStorage.GetAsync("RSAPublicXMLKey");
            });

            await TapRow("ChoiceList", "Import or recover an existing account");
            await WaitForPage<DeviceWarning>();
            await Tap("BtnYes");
            var codePage = await WaitForPage<DeviceCodeGen>();
            // The QR view's value stays null until a barcode image sits in QrCode, so WaitFor
            // keeps polling.
            string code = await WaitFor(() => (ConsolePhone.CurrentPage.FindByName<ContentView>("QrCode").Content as ZXingBarcodeImageView)?.BarcodeValue, "import code");
            Assert.StartsWith("import", code);
            Assert.Contains("QR: " + code, await WaitForScreen("Refreshing in"));

            await AsPhone(account, async () => Assert.True((await ApiCaller.Instance.CallSendImportDetails(code)).processed));
            await WaitForScreen("Your account was imported to this device.");
            // the code page is covered: its timer stops refreshing
            var refresh = await UI(() => codePage.FindByName<Label>("RefreshLabel").Text);
            // If the label changed during this pause, the covered code page's refresh timer would
            // still be running.
            await Task.Delay(1500);
            Assert.Equal(refresh, await UI(() => codePage.FindByName<Label>("RefreshLabel").Text));
            Assert.Equal(login, await SecureStorage.GetAsync("login"));
            Assert.Equal(key, await SecureStorage.GetAsync("RSAPrivateXMLKey"));
            Assert.Equal(publicKey, await SecureStorage.GetAsync("RSAPublicXMLKey"));
            await Tap("backHomeButton");

            await OpenSettings("My e-mails");
            await WaitForScreen("bob@mail.example");
        }
    }
}
