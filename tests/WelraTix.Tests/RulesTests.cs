/*
 * Checks what a fresh device offers when a request names an e-mail or phone it lacks. An
 * authorization request offers to add both. A 2fa request for a phone shows the number masked to
 * its last four digits and stays pending on the backend.
 */
using System.Threading.Tasks;
using Xunit;

namespace WelraTix.Tests
{
    public class RulesTests : PhoneFixture
    {
        [Fact]
        public async Task MissingEmailOrPhoneIsOffered()
        {
            await StartFresh();
            var contract = await Request(new { type = "authorization", application = "Sample One", question = "Sign?", email = "dan@mail.example", phone = "+1 555 123 4567" });
            await Scan((string)contract["url"]);
            var screen = await WaitForScreen("[Add Email]");
            Assert.Contains("No authorized phone # or email was found in this device.", screen);
            Assert.Contains("[Add Phone #]", screen);

            // Here the deny button leads to the phone-adding screen, and popping to root brings
            // back the scanner for the second request.
            await Tap("denyButton");
            await WaitForScreen("PhoneAdd");
            await UI(() => Xamarin.Forms.Shell.Current.Navigation.PopToRootAsync());
            var twoFactor = await Request(new { type = "2fa", application = "Sample One", question = "Sign in?", phone = "+1 555 123 4567" });
            await Scan((string)twoFactor["url"]);
            Assert.Contains("No authorized phone # (*******4567) was found in this device.", await WaitForScreen("[Add Phone #]"));
            Assert.Equal("pending", await RequestState((string)twoFactor["id"]));
        }
    }
}
