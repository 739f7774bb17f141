/*
 * Shared colour constants; PrimaryGreen and AcceptGreen hold the same hex value, and
 * DisabledButton is light grey.
 */
using Xamarin.Forms;

namespace WelraTix.DorsaZa.Base
{
    public static class CircleColors
    {
        public static readonly Color PrimaryGreen = Color.FromHex("#3EBAB6");
        public static readonly Color AcceptGreen = Color.FromHex("#3EBAB6");
        public static readonly Color DenyRed = Color.Red;
        public static readonly Color DisabledButton = Color.LightGray;
    }
}
