/*
 * Shell page that maps the "Browser" route to CircleBrowser and, each time it is constructed,
 * stores the ClientShared singleton in a static field and calls Start on it.
 */
using PAClientShared;
using WelraTix.DorsaZa.Views;
using Xamarin.Forms;

namespace WelraTix
{
    public partial class AppShell : Shell
    {
        public static ClientShared _circle;

        public AppShell()
        {
            InitializeComponent();
            Routing.RegisterRoute("Browser", typeof(CircleBrowser));
            _circle = ClientShared.Instance;
            _circle.Start();
        }
    }
}
