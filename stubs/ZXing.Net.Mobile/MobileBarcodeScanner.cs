// Stand-in for ZXing.Net.Mobile (not served here): the camera scanner; the person at the console or a test supplies the code's text.
using System.Threading.Tasks;
using Xamarin.Forms.Platform;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public async Task<Result> Scan()
        {
            var text = await ConsolePhone.AskAsync("Camera: scan a code (type the text it holds)");
            return string.IsNullOrEmpty(text) ? null : new Result(text, null, null, BarcodeFormat.QR_CODE);
        }
    }
}
