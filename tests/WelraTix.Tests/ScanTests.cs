/*
 * Runs scanning flows on a fresh device and checks each request's state on the backend afterwards.
 * They cover a login accepted, a login denied from the clipboard, a 2fa that first registers its
 * e-mail, and authorizations denied, accepted and rescanned. Codes are refused when they are a
 * device code, belong to another app or name an unknown request.
 */
using System.Threading.Tasks;
using WelraTix.DorsaZa.Views;
using Xamarin.Forms.Platform;
using Xunit;

namespace WelraTix.Tests
{
    public class ScanTests : PhoneFixture
    {
        [Fact]
        public async Task LoginScannedAcceptedThenFromClipboardDenied()
        {
            await StartFresh();
            var login = await Request(new { type = "login", application = "Sample One" });
            await Scan((string)login["url"]);
            Assert.Contains("Would like to log you in", await WaitForScreen("[Accept]"));
            await Tap("acceptButton");
            await WaitForScreen("Your login is authenticated");
            // The backend reports a fulfilled request as "fullfilled".
            Assert.Equal("fullfilled", await RequestState((string)login["id"]));

            await Tap("backHomeButton");
            await WaitForPage<ScanPage>();
            await Task.Delay(2500);
            var second = await Request(new { type = "login", application = "Sample One" });
            // The second login comes through the clipboard: after ResumeAsync its question shows
            // without a scan, and the clipboard is left empty.
            ConsolePhone.ClipboardText = (string)second["url"];
            await ConsolePhone.ResumeAsync();
            await WaitForScreen("Would like to log you in");
            Assert.Equal("", ConsolePhone.ClipboardText);
            await Tap("denyButton");
            await WaitForPage<ScanPage>();
            // Denying a login leaves it pending. An authorization denied below is marked denied
            // instead.
            Assert.Equal("pending", await RequestState((string)second["id"]));
        }

        [Fact]
        public async Task TwoFactorRegistersMissingEmailThenAuthorizes()
        {
            await StartFresh();
            var first = await Request(new { type = "2fa", application = "Sample One", question = "Sign in?", email = "bob@mail.example" });
            await Scan((string)first["url"]);
            Assert.Contains("The email (b***@ma***) is not registered in this device.", await WaitForScreen("[Register Email]"));
            await Type("edtConfirmationEmail", "Bob@mail.example");
            await Tap("acceptButton");
            await WaitForPage<VerifyAddEmail>();
            await Type("edtCodeConfirmation", await BackendCode("bob@mail.example"));
            await Tap("BtnProcessEmailVerification");
            await WaitForScreen("Email Added");
            Assert.Equal("fullfilled", await RequestState((string)first["id"]));

            await Tap("backHomeButton");
            // With the e-mail now registered, the same kind of request goes straight to the
            // approval question.
            var second = await Request(new { type = "2fa", application = "Sample One", question = "Approve the transfer?", email = "bob@mail.example" });
            await Scan((string)second["url"]);
            Assert.Contains("Approval Request \n\nApprove the transfer?", await WaitForScreen("[Accept]"));
            await Tap("acceptButton");
            await WaitForScreen("Authorization Sent");
            Assert.Equal("fullfilled", await RequestState((string)second["id"]));
        }

        [Fact]
        public async Task AuthorizationDeniedAcceptedAndAlreadyFulfilled()
        {
            await StartFresh();
            var denied = await Request(new { type = "authorization", application = "Sample One", question = "Pay 20 EUR to Shop?", contractId = "C-1001" });
            await Scan((string)denied["url"]);
            var screen = await WaitForScreen("[Deny]");
            Assert.Contains("Contract ID: C-1001", screen);
            Assert.Contains("Pay 20 EUR to Shop?", screen);
            await Tap("denyButton");
            await WaitForScreen("Authorization DENIED");
            Assert.Equal("denied", await RequestState((string)denied["id"]));

            await Tap("backHomeButton");
            var accepted = await Request(new { type = "authorization", application = "Sample One", question = "Pay 5 EUR?", contractId = "C-1002" });
            await Scan((string)accepted["url"]);
            await WaitForScreen("[Accept]");
            await Tap("acceptButton");
            await WaitForScreen("Authorization Sent");
            Assert.Equal("fullfilled", await RequestState((string)accepted["id"]));

            await Tap("backHomeButton");
            // Scanning the fulfilled request again reports it as already done instead of asking.
            await Scan((string)accepted["url"]);
            Assert.Contains("This request was already FULFILLED.", await WaitForScreen("[OK, Understood]"));
        }

        [Fact]
        public async Task DeviceForeignAndUnknownCodesAreRefused()
        {
            await StartFresh();
            // A code shaped as import key|device id gets the device-code prompt on this scanner.
            await Scan("importAbCdEf0123456789abcdef01|dev-1");
            await WaitForPrompt("Device Code detected");
            await Scan("https://login.other.example/login/abc");
            await WaitForPrompt("This code is not valid for this app");
            // A code for another host leaves the scanner page in place.
            Assert.IsType<ScanPage>(await UI(() => ConsolePhone.CurrentPage));
            // A known host with an unknown request id gets the not-valid-or-expired prompt.
            await Scan("https://login.sample-one.example/login/no-such-request");
            await WaitForPrompt("This code is not valid or has expired");
        }
    }
}
