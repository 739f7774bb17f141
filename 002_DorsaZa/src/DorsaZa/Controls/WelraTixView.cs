/*
 * WebView subclass that adds an OnCircleActionReceived event carrying a string.
 */
using System;
using Xamarin.Forms;

namespace WelraTix.Controls
{
    public class WelraTixView : WebView
    {
        public event EventHandler<string> OnCircleActionReceived;
    }
}
