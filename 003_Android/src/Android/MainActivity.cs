using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Plugin.Fingerprint;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Mobile;
namespace WelraTix.Droid
{
    /// <summary>
    /// SingleTask keeps a single instance for links too, and the listed configuration changes do
    /// not recreate the activity.
    /// </summary>
    [Activity(Label = "WelraTix", Theme = "@style/Theme.MaterialComponents.Light.NoActionBar", MainLauncher = true, Exported = true,
        LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "welratix", DataHost = "open")]
    public class MainActivity : FormsAppCompatActivity
    {
        public const int FILECHOOSER_RESULTCODE = 1;
        private Action<int, Result, Intent> mResultCallback;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            MobileBarcodeScanner.Initialize(Application);
            // The resolver is a lambda, so the plugin looks up the current activity on each use.
            CrossFingerprint.SetCurrentActivityResolver(() => Xamarin.Essentials.Platform.CurrentActivity);

            //NOTE: FormsAppCompatActivity hands each welratix://open/ intent (at start and in OnNewIntent) to
            //      App.OnAppLinkRequestReceived, which hands it to CircleBrowser.LoadUrlFromDeeplink or the new browser page
            LoadApplication(new App());
        }

        // Only one callback is held; a second call before a result replaces the first, and the
        // pending result then goes to the newer callback.
        public void StartActivity(Intent intent, int requestCode, Action<int, Result, Intent> resultCallback)
        {
            mResultCallback = resultCallback;
            StartActivityForResult(intent, requestCode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            mResultCallback?.Invoke(requestCode, resultCode, data);
            // Cleared after each result so a callback runs at most once; results for requests
            // started elsewhere also reach it and clear it, whatever their request code.
            mResultCallback = null;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
