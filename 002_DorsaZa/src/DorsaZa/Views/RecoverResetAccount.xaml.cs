/*
 * Presents a list of account recovery choices and runs the chosen one. Tapping an item dispatches
 * on its redirectTo value: "StartFresh" wipes the device in the background, and "ReplaceDevice"
 * goes through a warning page to device code generation. The static IsProcessingRecover flag
 * blocks the back button while a recovery runs. ShowLoading swaps the list for a loading view and
 * starts a timed progress bar, which stops once LeftScreen is set on disappearing. IsForFirstTime
 * controls whether a confirmation is asked and where navigation goes afterwards.
 */
using System;
using System.Threading.Tasks;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using WelraTix.DorsaZa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace WelraTix.DorsaZa.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecoverResetAccount : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every instance of this page. It is set when a recovery starts
        /// and cleared when it finishes or fails.
        /// </summary>
        public static bool IsProcessingRecover;
        bool IsForFirstTime = false;
        /// <summary>
        /// The progress timer reads this flag and stops ticking once the page is no longer shown.
        /// </summary>
        bool LeftScreen;
        public RecoverResetAccount()
        {
            InitializeComponent();
            IsForFirstTime = false;
            ChoiceList.ItemTapped += ChoiceList_ItemTapped;
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, so both constructors
        /// leave IsForFirstTime false unless true is passed explicitly.
        /// </summary>
        public RecoverResetAccount(bool isFirstTime=false)
        {
            InitializeComponent();
            IsForFirstTime = isFirstTime;
            ChoiceList.ItemTapped += ChoiceList_ItemTapped;
        }

        protected override bool OnBackButtonPressed()
        {
            if (IsProcessingRecover)
            {
                DorsaZaUtils.ShowError("Please wait!", "Please wait until this process is completed");
            }
            // Returning true consumes the press, so the page can only be left with the back button
            // while no recovery is running.
            return IsProcessingRecover;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resetting the flag on each appearance lets a progress timer started later keep
            // running.
            LeftScreen = false;
            ShowLoading(false);
            Title = "Please Select";
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            LeftScreen = true;
        }
        private void ShowLoading(bool show)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadingScreen.IsVisible = show;
                ChoiceList.IsVisible = !show;
            });
            if (show)
            {
                StartLoading();
            }
        }
        private void StartLoading()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Title = "Please Wait";
                progressBar.BackgroundColor = Color.FromHex("#fafafa");
                // With interval 3 and total 120, progress starts at 3/120 = 0.025 and grows by
                // 0.025 per tick. It is clamped so it never exceeds 1.0.
                double totalTime = 120;//set this to 120 to support even the slowest networks
                double interval = 3;
                double elapsedTime = interval;
                progressBar.Progress = interval / totalTime; //some progress to show that we are loading
                Device.StartTimer(TimeSpan.FromSeconds(interval), () =>
                {
                    // Returning false ends the Device.StartTimer loop. The timer stops as soon as
                    // the page has been left.
                    if (!LeftScreen)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            elapsedTime += interval;
                            if (elapsedTime > totalTime)
                            {
                                elapsedTime = totalTime;
                            }
                            progressBar.Progress = elapsedTime / totalTime;

                        });
                    }
                    else
                    {
                        return false;
                    }
                    return elapsedTime < totalTime;
                });
            });

        }
        /// <summary>
        /// Passed to DeviceWarning as a callback. In first-time mode it pops a page, then shows
        /// loading and wipes the device before pushing DeviceCodeGen.
        /// </summary>
        private async Task PushDeviceCodeGen()
        {
            Title = "";
            if (IsForFirstTime)
            {
                await Shell.Current.Navigation.PopAsync();
                ShowLoading(true);
                await DorsaZaUtils.WipeUserDevice();
            }
            await Shell.Current.Navigation.PushAsync(new DeviceCodeGen());
        }
        async void ChoiceList_ItemTapped(System.Object sender, ItemTappedEventArgs e)
        {
            ListView lv = (ListView)sender;
            SettingsViewModel item = (SettingsViewModel)lv.SelectedItem;
            // Clearing the selection lets the same item be tapped again.
            lv.SelectedItem = null;
            try
            {
                switch (item.redirectTo)
                {
                    case "StartFresh":
                        if (!IsForFirstTime)
                        {
                            // Dismissing the sheet or choosing cancel returns a value other than
                            // the confirm text, so the reset is aborted.
                            var answer = await DisplayActionSheet("Confirm Start Fresh? This operation will reset your account.", "No, Cancel", "Yes, Start Fresh");
                            if (answer != "Yes, Start Fresh")
                                return;
                        }
                        IsProcessingRecover = true;
                        // The work is not awaited, so the surrounding catch never sees its
                        // exceptions. The OnlyOnFaulted continuation below handles them instead.
                        _ = Task.Run(async () =>
                        {
                            ShowLoading(true);
                            await DorsaZaUtils.WipeUserDevice();

                            // For first-time use on Android, the wipe is run a second time after a
                            // five-second delay.
                            if (IsForFirstTime && Device.RuntimePlatform == Device.Android)
                            {
                                await Task.Delay(5000);
                                await DorsaZaUtils.WipeUserDevice();
                            }

                            // Navigation and the flag reset are posted to the main thread.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                IsProcessingRecover = false;
                                if (IsForFirstTime)
                                {
                                    await Shell.Current.Navigation.PopModalAsync();
                                }
                                else
                                {
                                    await Shell.Current.Navigation.PushAsync(new SuccessPage(false, AuthTypes.session, "Setup Completed"));
                                }
                            });

                        }).ContinueWith(t =>
                        {
                            IsProcessingRecover = false;
                            ShowLoading(false);
                            // A faulted task carries an AggregateException, so the message is
                            // taken from the inner exception.
                            DorsaZaUtils.ShowError("Whoops", t.Exception.InnerException.Message);
                        }, TaskContinuationOptions.OnlyOnFaulted);
                        break;
                    case "ReplaceDevice":
                        Title = "";
                        IsProcessingRecover = true;
                        if (IsForFirstTime) await Shell.Current.Navigation.PopModalAsync();
                        await Shell.Current.Navigation.PushAsync(new DeviceWarning(PushDeviceCodeGen));
                        // The flag is cleared as soon as DeviceWarning has been pushed, not when
                        // its flow completes.
                        IsProcessingRecover = false;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                IsProcessingRecover = false;
                DorsaZaUtils.ShowError("Whoops", ex.Message);
            }
        }
    }
}
