/*
 * Drives the in-app browser on a fresh phone through address-bar searches, back and forward, an
 * app link that opens a page, and a sign-in URL that hands over to the request check page. Each
 * step runs on the UI thread and reads back Shown, so every assertion checks both the web view's
 * address and the address bar's text.
 */
using System;
using System.Threading.Tasks;
using WelraTix.DorsaZa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xunit;

namespace WelraTix.Tests
{
    public class CircleBrowserTests : PhoneFixture
    {
        [Fact]
        public async Task AddressBarHistoryAppLinkAndSignIn()
        {
            await StartFresh();
            var browser = await CircleBridge.OpenAsync();
            Assert.Equal("https://webview.example|https://webview.example", await UI(() => Shown(browser)));

            Assert.Equal("http://example.org/page|http://example.org/page", await Search(browser, "example.org/page"));
            Assert.Equal("https://www.google.com/search?q=circle+browser|https://www.google.com/search?q=circle+browser", await Search(browser, "circle browser"));
            // Back returns to the earlier page and Forward to the later one, and the address bar
            // follows both.
            Assert.Equal("http://example.org/page|http://example.org/page", await Press(browser, "bnBack"));
            Assert.Equal("https://www.google.com/search?q=circle+browser|https://www.google.com/search?q=circle+browser", await Press(browser, "bnForward"));

            await ConsolePhone.OpenLinkAsync(new Uri("welratix://open/https://news.example/today"));
            // WaitFor polls until the current page is a CircleBrowser showing the linked address,
            // and that page is kept for the sign-in step.
            var linked = await WaitFor(() => ConsolePhone.CurrentPage is CircleBrowser page && Shown(page) == "https://news.example/today|https://news.example/today" ? page : null, "the app link's page");

            var request = await Request(new { type = "login", application = "Sample One" });
            // Browse is expected to return false for a sign-in URL carrying the new request's id,
            // after which the app moves to AuthCheckPage with that request's question.
            Assert.False(await UI(() => linked.FindByName<WebView>("wViewCircle").Browse("https://signin.example/login/" + request["id"])));
            await WaitForPage<AuthCheckPage>();
            Assert.Contains("Would like to log you in.", await WaitForScreen("Sample One"));
        }

        //NOTE: the web view's address and the address bar's text
        private static string Shown(CircleBrowser browser)
        {
            return (browser.FindByName<WebView>("wViewCircle").Source as UrlWebViewSource).Url + "|" + browser.FindByName<SearchBar>("eAddressBar").Text;
        }

        private static Task<string> Search(CircleBrowser browser, string text)
        {
            return UI(() =>
            {
                var bar = browser.FindByName<SearchBar>("eAddressBar");
                bar.Text = text;
                bar.OnSearchButtonPressed();
                return Shown(browser);
            });
        }

        private static Task<string> Press(CircleBrowser browser, string button)
        {
            return UI(() =>
            {
                browser.FindByName<ImageButton>(button).SendClicked();
                return Shown(browser);
            });
        }
    }
}
