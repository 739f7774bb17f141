// Stand-in for Xamarin.Forms (not served here): Device, the one UI thread and the console phone (screen, touch and prompts).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Platform;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string Android = "Android";

        /// <summary>
        /// This is always Android, whichever system runs the stub, whereas Xamarin.Forms reports
        /// the real platform.
        /// </summary>
        public static string RuntimePlatform => Android;

        public static void BeginInvokeOnMainThread(Action action)
        {
            UiThread.Context.Post(_ => action(), null);
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            return InvokeOnMainThreadAsync(() =>
            {
                action();
                return true;
            });
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (UiThread.IsCurrent)
            {
                return Task.FromResult(func());
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            return InvokeOnMainThreadAsync<Task>(funcTask).Unwrap();
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            return InvokeOnMainThreadAsync<Task<T>>(funcTask).Unwrap();
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            BeginInvokeOnMainThread(async () =>
            {
                do
                {
                    await Task.Delay(interval);
                }
                while (callback());
            });
        }
    }
}

namespace Xamarin.Forms.Platform
{
    /// <summary>
    /// This stands in for the phone's main thread: the first post starts one background thread,
    /// which runs the queued callbacks in order. Awaits on that thread resume through this context.
    /// </summary>
    internal sealed class UiThread : SynchronizationContext
    {
        internal static readonly UiThread Context = new UiThread();
        private static readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private static Thread thread;

        internal static bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                if (thread == null)
                {
                    thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
                    thread.Start();
                }
            }
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Device.InvokeOnMainThreadAsync(() => d(state)).Wait();
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        private static void Loop()
        {
            SetSynchronizationContext(Context);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    // The error is printed and the loop goes on, whereas on a phone an exception
                    // left unhandled on the UI thread ends the app.
                    Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                }
            }
        }
    }

    /// <summary>
    /// This takes the place of the touch screen: it prints the current page as text and turns
    /// console lines into taps, typing and navigation. Prompts, web view scripts and the clipboard
    /// go to the console, or to the Answer and JavaScript hooks a test can set.
    /// </summary>
    public static class ConsolePhone
    {
        internal const double ScreenWidth = 411;
        internal const double ScreenHeight = 731;
        private static readonly List<(string Question, string[] Choices, TaskCompletionSource<string> Answer)> questions = new List<(string, string[], TaskCompletionSource<string>)>();
        private static bool started;
        private static bool running;

        public static Func<string, string[], string> Answer { get; set; }
        public static Func<string, string> JavaScript { get; set; }
        public static string ClipboardText { get; set; }

        public static Page CurrentPage
        {
            get
            {
                var app = Application.Current;
                return app?.Modal.LastOrDefault() ?? app?.MainPage?.Navigation.NavigationStack.Last();
            }
        }

        /// <summary>
        /// Where a phone would show a dialog, the question joins a queue that is printed one
        /// question at a time and answered from the console. When the Answer hook is set, it
        /// answers at once instead.
        /// </summary>
        public static Task<string> AskAsync(string question, params string[] choices)
        {
            var answer = Answer;
            if (answer != null)
            {
                return Task.FromResult(answer(question, choices));
            }
            var pending = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (questions)
            {
                questions.Add((question, choices, pending));
                if (questions.Count == 1)
                {
                    PrintQuestion();
                }
            }
            if (!running)
            {
                Task.Run(() => TryAnswer(Console.ReadLine()));
            }
            return pending.Task;
        }

        public static async Task<Application> StartAsync(Func<Application> createApp)
        {
            return await Device.InvokeOnMainThreadAsync(() =>
            {
                started = false;
                var app = createApp();
                Application.Current = app;
                app.OnStart();
                started = true;
                CurrentPage?.SendAppearing();
                return app;
            });
        }

        public static void Run(Func<Application> createApp)
        {
            StartAsync(createApp).GetAwaiter().GetResult();
            running = true;
            Console.WriteLine(Device.InvokeOnMainThreadAsync(Screen).Result);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (!TryAnswer(line))
                {
                    try
                    {
                        Device.InvokeOnMainThreadAsync(() => Command(line.Trim())).GetAwaiter().GetResult();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("! " + e.Message);
                    }
                }
                Thread.Sleep(500);
                Console.WriteLine(Device.InvokeOnMainThreadAsync(Screen).Result);
            }
            running = false;
        }

        public static Task ResumeAsync()
        {
            return Device.InvokeOnMainThreadAsync(() => Application.Current.OnResume());
        }

        public static Task OpenLinkAsync(Uri uri)
        {
            return Device.InvokeOnMainThreadAsync(() => Application.Current.OnAppLinkRequestReceived(uri));
        }

        public static string Screen()
        {
            var page = CurrentPage;
            if (page == null)
            {
                return "(no page)";
            }
            var text = new StringBuilder();
            text.AppendLine($"=== {page.Title} [{page.GetType().Name}] ===");
            if (Shell.Current is Shell shell && !Application.Current.Modal.Any() && Shell.GetTabBarIsVisible(page))
            {
                text.AppendLine("Tabs: " + string.Join(" | ", shell.CurrentItem.Items.Select(t => t == shell.CurrentItem.CurrentItem ? $"[{TabTitle(t)}]" : TabTitle(t))));
            }
            foreach (var line in Lines(page))
            {
                text.AppendLine(line);
            }
            return text.ToString();
        }

        internal static void Transition(Action change)
        {
            var before = started ? CurrentPage : null;
            change();
            var after = started ? CurrentPage : null;
            if (before != after)
            {
                before?.SendDisappearing();
                after?.SendAppearing();
            }
        }

        /// <summary>
        /// A WebView would run the script in its page; here the JavaScript hook answers, or else
        /// the script is only printed and null comes back.
        /// </summary>
        internal static string RunScript(string script)
        {
            var javaScript = JavaScript;
            if (javaScript != null)
            {
                return javaScript(script);
            }
            Console.WriteLine("JS> " + script);
            return null;
        }

        private static void PrintQuestion()
        {
            var (question, choices, _) = questions[0];
            Console.WriteLine("?? " + question);
            for (var i = 0; i < choices.Length; i++)
            {
                Console.WriteLine($"   {i + 1}) {choices[i]}");
            }
            Console.WriteLine(choices.Length == 0 ? "   (type the answer; an empty line cancels)" : "   (number or text; an empty line cancels)");
        }

        private static bool TryAnswer(string line)
        {
            lock (questions)
            {
                if (questions.Count == 0)
                {
                    return false;
                }
                var (_, choices, answer) = questions[0];
                questions.RemoveAt(0);
                line = line?.Trim();
                if (string.IsNullOrEmpty(line))
                {
                    answer.SetResult(null);
                }
                else if (choices.Length == 0)
                {
                    answer.SetResult(line);
                }
                else
                {
                    answer.SetResult(int.TryParse(line, out var n) && n >= 1 && n <= choices.Length ? choices[n - 1] : choices.FirstOrDefault(c => Same(c, line)));
                }
                if (questions.Count > 0)
                {
                    PrintQuestion();
                }
                return true;
            }
        }

        private static void Command(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            var page = CurrentPage;
            var app = Application.Current;
            switch (verb)
            {
                case "":
                    break;
                case "tap":
                    Tap(page, arg);
                    break;
                case "type":
                    Type(page, arg);
                    break;
                case "toggle":
                    var toggle = Find<Switch>(page, s => arg == "" || Same(s.StyleId, arg));
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case "item":
                    Item(page, arg);
                    break;
                case "tab":
                    var item = Shell.Current.CurrentItem;
                    item.CurrentItem = item.Items.First(t => Same(TabTitle(t), arg));
                    break;
                case "back":
                    if (!page.SendBackButtonPressed())
                    {
                        _ = app.Modal.Any() ? page.Navigation.PopModalAsync() : page.Navigation.PopAsync();
                    }
                    break;
                case "web":
                    Find<WebView>(page, w => true).Browse(arg);
                    break;
                case "paste":
                    ClipboardText = arg;
                    break;
                case "resume":
                    // Sleep and resume come back to back, in place of the app leaving the screen
                    // and returning.
                    app.OnSleep();
                    app.OnResume();
                    break;
                // The address goes straight to the app, as the system would hand it over when a
                // link opens the app.
                case "link":
                    app.OnAppLinkRequestReceived(new Uri(arg));
                    break;
                default:
                    Console.WriteLine("Commands: tap <button>, type <entry> <text>, toggle <switch>, item <row>, tab <title>, back, web <url>, paste <text>, resume, link <uri>, quit");
                    break;
            }
        }

        private static void Tap(Page page, string arg)
        {
            var view = Find<View>(page, v => (v is Button || v is ImageButton || v.GestureRecognizers.Count > 0)
                && (Same(v.StyleId, arg) || Same((v as Button)?.Text, arg) || v is Label label && Same(LabelText(label), arg)));
            if (!view.IsEnabled)
            {
                throw new InvalidOperationException(arg + " is disabled");
            }
            (view as Button)?.SendClicked();
            (view as ImageButton)?.SendClicked();
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                tap.SendTapped(view);
            }
        }

        private static void Type(Page page, string arg)
        {
            var inputs = All(page).OfType<InputView>().ToList();
            var input = inputs.FirstOrDefault(i => Prefix(i.StyleId, arg) || Prefix(i.Placeholder, arg));
            var text = arg;
            if (input != null)
            {
                text = arg.Substring((Prefix(input.StyleId, arg) ? input.StyleId : input.Placeholder).Length).Trim();
            }
            else
            {
                input = inputs.Count == 1 ? inputs[0] : throw new InvalidOperationException("No single entry for " + arg);
            }
            input.Text = text;
            (input as SearchBar)?.OnSearchButtonPressed();
        }

        private static void Item(Page page, string arg)
        {
            foreach (var list in All(page).OfType<ListView>())
            {
                var rows = list.Rows().Select(RowText).ToList();
                var index = int.TryParse(arg, out var n) ? n - 1 : rows.FindIndex(r => r.IndexOf(arg, StringComparison.OrdinalIgnoreCase) >= 0);
                if (index >= 0 && index < rows.Count)
                {
                    list.NotifyRowTapped(index);
                    return;
                }
            }
            throw new InvalidOperationException("No row " + arg);
        }

        private static T Find<T>(Page page, Func<T, bool> match) where T : class
        {
            return All(page).OfType<T>().FirstOrDefault(match) ?? throw new InvalidOperationException($"No {typeof(T).Name} on the screen matches that");
        }

        private static IEnumerable<Element> All(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return Enumerable.Empty<Element>();
            }
            return new[] { element }.Concat(element.LogicalChildren.SelectMany(All));
        }

        private static IEnumerable<string> Lines(Element element)
        {
            return All(element).Select(Line).Where(l => l != null);
        }

        private static string Line(Element element)
        {
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    return string.IsNullOrEmpty(text) || label.FontFamily != null ? null : text + (label.GestureRecognizers.Count > 0 ? "  (tap)" : "");
                case Button button:
                    return $"[{button.Text}]" + (button.IsEnabled ? "" : " (disabled)");
                case ImageButton imageButton:
                    return $"[{imageButton.StyleId}]";
                case InputView input:
                    return $"{input.GetType().Name} {input.StyleId} ({input.Placeholder}): {input.Text}";
                case Switch toggle:
                    return $"Switch {toggle.StyleId}: " + (toggle.IsToggled ? "on" : "off");
                case ListView list:
                    var rows = list.Rows().Select((r, i) => $"  {i + 1}. {RowText(r)}");
                    return string.Join(Environment.NewLine, new[] { "List " + list.StyleId + ":" }.Concat(rows));
                case WebView web:
                    return "Web: " + (web.Source as UrlWebViewSource)?.Url;
                default:
                    var described = element.ToString();
                    return described == element.GetType().ToString() ? null : described;
            }
        }

        private static string RowText(Element row)
        {
            return string.Join("  ", All(row).OfType<Label>().Select(Line).Where(l => l != null));
        }

        private static string LabelText(Label label)
        {
            return label.FormattedText?.ToString() ?? label.Text;
        }

        private static string TabTitle(ShellSection tab)
        {
            return tab.Title ?? tab.CurrentItem?.Title ?? tab.CurrentItem?.Route;
        }

        private static bool Same(string a, string b)
        {
            return !string.IsNullOrEmpty(a) && string.Equals(a.Trim(), b, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Prefix(string name, string arg)
        {
            return !string.IsNullOrEmpty(name) && arg.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase);
        }
    }
}
