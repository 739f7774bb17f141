using System.Linq;
using System.Threading.Tasks;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using Xamarin.Essentials;
using Xunit;

namespace WelraTix.Tests
{
    public class RulesTests : PhoneFixture
    {
        [Fact]
        public async Task CryptoAgreesWithBackend()
        {
            await StartFresh();
            var sent = await ApiCaller.Instance.CallSendConfirmationEmail("carol@mail.example");
            Assert.Equal(DorsaZaUtils.HashText("carol@mail.example"), sent.hashedEmail);
            sent.code = await BackendCode("carol@mail.example");
            sent.encryptedMail = await DorsaZaUtils.EncryptText("carol@mail.example");
            Assert.True((await ApiCaller.Instance.CallVerifyEmailCode(sent)).processed);
            var info = await ApiCaller.Instance.CallGetUserDetails();
            Assert.Equal("carol@mail.example", await info.emails.Single().getDecryptedEmail());

            string publicKey = await SecureStorage.GetAsync("RSAPublicXMLKey");
            Assert.True((await ApiCaller.Instance.CallSaveUserPubKey(ApiState.HandShake.PvtKeyID, publicKey)).processed);
            Assert.Null(await ApiCaller.Instance.CallSaveUserPubKey("key-unknown", publicKey));
        }

        [Fact]
        public async Task MissingEmailOrPhoneIsOffered()
        {
            await StartFresh();
            var contract = await Request(new { type = "authorization", application = "Sample One", question = "Sign?", email = "dan@mail.example", phone = "+1 555 123 4567" });
            await Scan((string)contract["url"]);
            var screen = await WaitForScreen("[Add Email]");
            Assert.Contains("No authorized phone # or email was found in this device.", screen);
            Assert.Contains("[Add Phone #]", screen);

            await Tap("denyButton");
            await WaitForScreen("PhoneAdd");
            await UI(() => Xamarin.Forms.Shell.Current.Navigation.PopToRootAsync());
            var twoFactor = await Request(new { type = "2fa", application = "Sample One", question = "Sign in?", phone = "+1 555 123 4567" });
            await Scan((string)twoFactor["url"]);
            Assert.Contains("No authorized phone # (*******4567) was found in this device.", await WaitForScreen("[Add Phone #]"));
            Assert.Equal("pending", await RequestState((string)twoFactor["id"]));
        }

        [Fact]
        public async Task WrongCodesAreRefused()
        {
            await StartFresh();
            await Scan("https://login.sample-one.example/login/no-such-request");
            await WaitForPrompt("This code is not valid or has expired");

            var sent = await ApiCaller.Instance.CallSendConfirmationEmail("erin@mail.example");
            sent.code = ((int.Parse(await BackendCode("erin@mail.example")) + 1) % 1000000).ToString("D6");
            sent.encryptedMail = await DorsaZaUtils.EncryptText("erin@mail.example");
            Assert.Equal("Invalid code", (await ApiCaller.Instance.CallVerifyEmailCode(sent)).error);

            Assert.Equal("The code is invalid or has expired", (await ApiCaller.Instance.CallSendImportDetails("importAbCdEf0123456789abcdef01|dev-1")).error);
        }
    }
}
