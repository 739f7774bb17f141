/*
 * Shared base for the UI tests. One backend process serves the whole run and starts on the first
 * read of BackendUrl, while each test gets a new App with its own temporary data folder.
 * InitializeAsync resets static app state and installs a question handler that records every
 * question in Prompts and answers from Dismiss, OnPrompt or Camera. The helpers run UI work on the
 * main thread and poll the screen, pages, prompts and backend output. Tests share statics,
 * environment variables and that output, and the assembly turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelraTix.Tests
{
    // One FirebaseBackend for the run; each test gets a new phone: its own data folder and a started App.
    public abstract class PhoneFixture : IAsyncLifetime
    {
        static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Holds every line the backend prints, for the whole run. The output handler and
        /// BackendCode both lock it because output arrives on another thread.
        /// </summary>
        static readonly List<string> BackendLines = new List<string>();
        /// <summary>
        /// Lazy makes StartBackend run once, on the first read of BackendUrl.
        /// </summary>
        static readonly Lazy<string> Backend = new Lazy<string>(StartBackend);

        public static string BackendUrl => Backend.Value;

        protected App App;
        protected readonly List<string> Prompts = new List<string>();
        protected Func<string, string[], string> OnPrompt;
        protected bool Dismiss;   //NOTE: while set, each question is dismissed without a choice
        /// <summary>
        /// The reply given to questions that start with "Camera"; Scan sets it to the code to be
        /// read.
        /// </summary>
        protected string Camera;

        static string StartBackend()
        {
            // Binding port 0 lets the system pick a free port. The listener is stopped at once so
            // the backend can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", $"FirebaseBackend.dll --port {port}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true
            };
            var backend = Process.Start(info);
            var ready = new TaskCompletionSource();
            backend.OutputDataReceived += (s, e) =>
            {
                lock (BackendLines)
                {
                    BackendLines.Add(e.Data ?? "");
                }
                // This line marks the backend as ready; StartBackend waits for it below, for at
                // most 30 seconds.
                if (e.Data?.StartsWith("FirebaseBackend listening") == true)
                {
                    ready.TrySetResult();
                }
            };
            backend.BeginOutputReadLine();
            // Kills the backend when the test process exits, so it does not outlive the run.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => backend.Kill();
            ready.Task.Wait(TimeSpan.FromSeconds(30));
            return $"http://127.0.0.1:{port}/";
        }

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("FIREBASE_BACKEND_URL", BackendUrl);
            Environment.SetEnvironmentVariable("WELRATIX_DATA", Directory.CreateTempSubdirectory("welratix-").FullName);
            ConsolePhone.ClipboardText = null;
            // Dismiss wins and returns null. Otherwise OnPrompt's answer is used, and when that is
            // null a Camera question gets Camera and any other question gets the first choice, for
            // example Yes for the choices Yes and No.
            ConsolePhone.Answer = (question, choices) =>
            {
                lock (Prompts)
                {
                    Prompts.Add(question);
                }
                return Dismiss ? null : OnPrompt?.Invoke(question, choices) ?? (question.StartsWith("Camera") ? Camera : choices.FirstOrDefault());
            };
            // These statics outlive a test's App, so they are cleared before the next App starts.
            ApiTemp.AuthUrl = null;
            ApiTemp.IsRecovery = false;
            ApiTemp.IsFroMobile = false;
            ApiState.CurrentAuthUserInfo = null;
            LockPage.IsShowingLock = false;
            App = (App)await ConsolePhone.StartAsync(() => new App());
        }

        //NOTE: the old App and its pages stay in memory: stop them reacting to the next test's phone
        public Task DisposeAsync()
        {
            return UI(() =>
            {
                // Unsubscribes the App from the ApiCaller channel and each shell content page from
                // AppResumed. Any SuccessPage still on the navigation or modal stack gets a back
                // press.
                MessagingCenter.Unsubscribe<string>(App, ApiCaller.CHANNEL_NAME);
                foreach (var page in Shell.Current.Items.SelectMany(i => i.Items).SelectMany(s => s.Items).Select(c => c.Content as Page))
                {
                    MessagingCenter.Unsubscribe<App>(page, "AppResumed");
                }
                foreach (var page in Shell.Current.Navigation.NavigationStack.Concat(Shell.Current.Navigation.ModalStack).OfType<SuccessPage>())
                {
                    page.SendBackButtonPressed();
                }
            });
        }

        protected static Task UI(Action action)
        {
            return Device.InvokeOnMainThreadAsync(action);
        }

        protected static Task<T> UI<T>(Func<T> func)
        {
            return Device.InvokeOnMainThreadAsync(func);
        }

        protected static Task<string> Screen()
        {
            return UI(ConsolePhone.Screen);
        }

        protected static async Task<T> WaitFor<T>(Func<T> get, string what)
        {
            // Polls up to 300 times, 100 ms apart, which is about 30 seconds plus UI time. Null
            // and false count as not ready, so a bool getter waits until it returns true.
            for (var i = 0; i < 300; i++)
            {
                var value = await UI(get);
                if (value != null && !Equals(value, false))
                {
                    return value;
                }
                await Task.Delay(100);
            }
            throw new TimeoutException("Waited for " + what + ". Screen:\n" + await Screen());
        }

        protected static Task<T> WaitForPage<T>() where T : Page
        {
            return WaitFor(() => ConsolePhone.CurrentPage as T, typeof(T).Name);
        }

        protected static Task<string> WaitForScreen(string text)
        {
            return WaitFor(() => ConsolePhone.Screen().Contains(text) ? ConsolePhone.Screen() : null, text);
        }

        protected Task<string> WaitForPrompt(string text)
        {
            return WaitFor(() =>
            {
                lock (Prompts)
                {
                    // Prompts keeps every question of the test, so an earlier matching question
                    // also satisfies this wait. Clear Prompts first to wait for a new one.
                    return Prompts.LastOrDefault(p => p.Contains(text));
                }
            }, "prompt " + text);
        }

        protected static Task Tap(string name)
        {
            return UI(() => ConsolePhone.CurrentPage.FindByName<Button>(name).SendClicked());
        }

        protected static Task Type(string name, string text)
        {
            return UI(() => ConsolePhone.CurrentPage.FindByName<Entry>(name).Text = text);
        }

        protected static Task Toggle(string name, bool on)
        {
            return UI(() => ConsolePhone.CurrentPage.FindByName<Switch>(name).IsToggled = on);
        }

        //NOTE: taps the row whose item has a string property equal to text
        protected static Task TapRow(string list, string text)
        {
            return UI(() =>
            {
                var view = ConsolePhone.CurrentPage.FindByName<ListView>(list);
                var items = view.ItemsSource.Cast<object>().ToList();
                // Only public string properties are compared. FindIndex gives -1 when no item
                // matches, and that index is passed on unchanged.
                view.NotifyRowTapped(items.FindIndex(i => i.GetType().GetProperties().Any(p => p.PropertyType == typeof(string) && (string)p.GetValue(i) == text)));
            });
        }

        //NOTE: first start: "Please Select" > Start Fresh, until Authenticate shows "Scan to Start"
        protected async Task StartFresh()
        {
            await WaitForPage<RecoverResetAccount>();
            await TapRow("ChoiceList", "Start Fresh - New Account");
            await WaitFor(() => ConsolePhone.CurrentPage is ScanPage scan && scan.FindByName<Button>("scanButton").IsVisible, "Scan to Start");
        }

        protected async Task Scan(string code)
        {
            await WaitForPage<ScanPage>();
            // Camera is set before the tap so a question starting with "Camera" is answered with
            // this code.
            Camera = code;
            await Tap("scanButton");
        }

        //NOTE: POST rp/request {type, application, question, email, phone, contractId} -> {id, url, state}
        protected static async Task<JObject> Request(object body)
        {
            // The reply is parsed as JSON whatever its status code.
            var reply = await Http.PostAsync(BackendUrl + "rp/request", new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json"));
            return JObject.Parse(await reply.Content.ReadAsStringAsync());
        }

        protected static async Task<string> RequestState(string id)
        {
            return (string)JObject.Parse(await Http.GetStringAsync(BackendUrl + "rp/request/" + id))["state"];
        }

        //NOTE: the last e-mail or SMS code the backend printed for target
        protected static Task<string> BackendCode(string target)
        {
            return WaitFor(() =>
            {
                lock (BackendLines)
                {
                    return BackendLines.LastOrDefault(l => Regex.IsMatch(l, $"^(EMAIL|SMS) CODE for {Regex.Escape(target)}: "))?.Split(": ").Last();
                }
            }, "code for " + target);
        }
    }
}
