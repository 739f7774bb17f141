using Android.App;
using Android.Content;
using Android.Webkit;
using WelraTix.Droid;
using WelraTix.Droid.Renderers;
using Java.Lang;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(WelraTixViewRenderer))]
namespace WelraTix.Droid.Renderers
{
    public class WelraTixViewRenderer : WebViewRenderer
    {
        private Activity mContext;
        public WelraTixViewRenderer(Context context) : base(context)
        {
            this.mContext = context as Activity;
#if DEBUG
            Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
#endif
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var userAgent = Control.Settings.UserAgentString;
                Control.Settings.UserAgentString = "CircleWV/" + userAgent;
            }

            Control.Settings.JavaScriptEnabled = true;
            Control.Settings.DomStorageEnabled = true;
            Control.Settings.MediaPlaybackRequiresUserGesture = false;
            Control.ClearCache(true);

            Control.SetWebChromeClient(new MyWebClient(mContext));
        }

        public class MyWebClient : Android.Webkit.WebChromeClient
        {
            Activity mContext = null;
            IValueCallback mUploadMessage;
            public MyWebClient(Activity context)
            {
                mContext = context;
            }

            [Android.Runtime.Register("onShowFileChooser", "(Landroid/webkit/WebView;Landroid/webkit/ValueCallback;Landroid/webkit/WebChromeClient$FileChooserParams;)Z", "GetOnShowFileChooser_Landroid_webkit_WebView_Landroid_webkit_ValueCallback_Landroid_webkit_WebChromeClient_FileChooserParams_Handler")]
            public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, WebChromeClient.FileChooserParams fileChooserParams)
            {
                var activity = Xamarin.Forms.Forms.Context as MainActivity;
                mUploadMessage = filePathCallback;
                var intent = fileChooserParams.CreateIntent();
                intent.PutExtra(Intent.ExtraAllowMultiple, true);
                activity.StartActivity(intent, MainActivity.FILECHOOSER_RESULTCODE, OnActivityResult);
                GC.KeepAlive(webView);
                GC.KeepAlive(filePathCallback);
                GC.KeepAlive(fileChooserParams);
                return true;
            }

            void OnActivityResult(int requestCode, Result resultCode, Intent data)
            {

                if (requestCode == MainActivity.FILECHOOSER_RESULTCODE)
                {
                    if (mUploadMessage == null)
                    {
                        return;
                    }

                    Android.Net.Uri[] results = null;
                    if (data != null)
                    {
                        var dataSet = data.ClipData;
                        if (dataSet != null)
                        {
                            results = new Android.Net.Uri[dataSet.ItemCount];
                            for (int i = 0; i < dataSet.ItemCount; i++)
                            {
                                var dataItem = dataSet.GetItemAt(i);
                                results[i] = dataItem.Uri;
                            }
                        }

                        var dataString = data.DataString;
                        if (dataString != null)
                        {
                            results = new Android.Net.Uri[] { Android.Net.Uri.Parse(dataString) };
                        }
                    }
                    mUploadMessage.OnReceiveValue(results);
                    mUploadMessage = null;
                }
            }
            [Android.Annotation.TargetApi(Value = 21)]
            public override void OnPermissionRequest(PermissionRequest request)
            {
                mContext.RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(mContext)
                        .SetMessage(request.Origin + " wants to use " + string.Join(", ", request.GetResources()))
                        .SetPositiveButton("Allow", (s, e) => request.Grant(request.GetResources()))
                        .SetNegativeButton("Deny", (s, e) => request.Deny())
                        .SetCancelable(false)
                        .Show();
                });
            }
        }
    }
}
