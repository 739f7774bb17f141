/*
 * Shows a QR code holding an import key and device ID fetched from the API, and fetches a new one
 * on a countdown. A one-second timer drives the countdown. At zero, it calls RequestCode, which
 * awaits RefreshCode for the API call and then posts the QR update to the main thread.
 * IsRefreshingCode is shared by the tick handler and RefreshCode, so a tick that arrives during a
 * call is skipped.
 */
using WelraTix.DorsaZa.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace WelraTix.DorsaZa.Views
{
    public partial class DeviceCodeGen : ContentPage
    {
        /// <summary>
        /// Ticks left before the next fetch; starting at 0 makes the first tick fetch at once, then
        /// it resets to 29, giving a fetch about every 30 ticks.
        /// </summary>
        private int TimeToRefresh;
        private bool IsRefreshingCode;
        string CurrentCode = "123";

        ZXing.Net.Mobile.Forms.ZXingBarcodeImageView QRcodeImage;

        Timer LocalTimer = new Timer();
        public DeviceCodeGen()
        {
            InitializeComponent();
            Title = "Replace Account";
            InstructionGroup.IsVisible = false;
            StartTimer();
        }
        private void StartTimer()
        {
            LocalTimer.Interval = 1000;
            // Attached once, from the constructor; OnAppearing only restarts the timer, so
            // revisiting the page adds no second handler.
            LocalTimer.Elapsed += LocalTimer_Elapsed;
            LocalTimer.Start();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LocalTimer.Start();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            LocalTimer.Stop();
        }

        /// <summary>
        /// Runs on a timer thread, hence the main-thread dispatch for the label; a skipped tick
        /// leaves the countdown unchanged.
        /// </summary>
        private async void LocalTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (IsRefreshingCode)
                return;
            if (TimeToRefresh == 0)
            {
                // If the API returns null or throws, RefreshCode leaves this null and the QR
                // receives that value.
                CurrentCode = null;
                await RequestCode();
                TimeToRefresh = 29;
            }
            else
                TimeToRefresh--;
            MainThread.BeginInvokeOnMainThread(() => RefreshLabel.Text = "Refreshing in " + TimeToRefresh.ToString());
        }

        private async Task RequestCode()
        {
            await RefreshCode();

            // Not awaited, so the countdown resets before the QR is redrawn.
            Task.Delay(50).ContinueWith((x) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    LoadingLabel.IsVisible = false;
                    InstructionGroup.IsVisible = true;
                    // The first fetch builds the view and places it in QrCode; later fetches only
                    // change its value.
                    if (QRcodeImage == null)
                    {
                        QRcodeImage = GenerateQR(CurrentCode);
                        QrCode.Content = QRcodeImage;
                    }
                    else
                        QRcodeImage.BarcodeValue = CurrentCode;
                });

            });
        }

        private async Task RefreshCode()
        {
            try
            {
                if (IsRefreshingCode || TimeToRefresh > 0)
                    return;
                IsRefreshingCode = true;
                var data = await ApiCaller.Instance.CallCreateDeviceCodeForImport();
                if (data != null)
                {
                    // The payload joins import key and device ID with a pipe.
                    CurrentCode = data.importKey + "|" + data.deviceID;
                }
                IsRefreshingCode = false;
            }
            catch (Exception)
            {
                IsRefreshingCode = false;
                return;
            }
        }

        private ZXing.Net.Mobile.Forms.ZXingBarcodeImageView GenerateQR(string codeValue)
        {
            QRcodeImage = new ZXing.Net.Mobile.Forms.ZXingBarcodeImageView
            {
                BarcodeFormat = ZXing.BarcodeFormat.QR_CODE,
                BarcodeOptions = new ZXing.QrCode.QrCodeEncodingOptions
                {
                    Height = 250,
                    Width = 250
                },
                BarcodeValue = codeValue,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            QRcodeImage.WidthRequest = 250;
            QRcodeImage.HeightRequest = 250;
            return QRcodeImage;
        }
    }
}
