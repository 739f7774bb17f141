/*
 * Console entry point that runs the Forms App on the ConsolePhone platform.
 */
using WelraTix;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            Xamarin.Forms.Platform.ConsolePhone.Run(() => new App());
        }
    }
}
