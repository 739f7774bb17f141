// Stand-in for ZXing.Net.Mobile.Forms (not served here): the barcode view, a Forms image holding the value the console shows.
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public BarcodeFormat BarcodeFormat { get; set; }
        public EncodingOptions BarcodeOptions { get; set; }
        public string BarcodeValue { get; set; }

        public override string ToString()
        {
            return "QR: " + BarcodeValue;
        }
    }
}
