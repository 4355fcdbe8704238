// Stands in for the phone and Xamarin.Forms' platform renderer, which can't run here. It starts
// the app, runs its timers, alerts and typed lines on one UI loop, keeps Application.Properties
// in a file, and prints what the screen shows after each typed line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BombDefuse;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs
{
    public class Phone : IPlatformServices, ISystemResourcesProvider, IDeserializer
    {
        public App App;
        public AlertArguments Alert;
        public bool Closed;
        readonly string file;
        readonly TextWriter screen;
        readonly List<Clock> clocks = new List<Clock>();

        public Phone(string folder, TextWriter screen)
        {
            // Properties.xml sits in the folder given here, not in the app's own storage that a
            // device keeps its properties in.
            file = Path.Combine(folder, "Properties.xml");
            this.screen = screen;
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            DependencyService.RegisterSingleton<IDeserializer>(this);
            App = new App();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Alert = alert, App.MainPage);
            App.MainPage.IsPlatformEnabled = true;
            ((NavigationProxy)App.MainPage.Navigation).Inner = new PhoneNavigation(this);
            App.SendStart();
        }

        public static void Main()
        {
            new Phone(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "BombDefuse"), Console.Out).Run(Console.In);
        }

        /// <summary>
        /// The UI loop: typed lines as they come, timers when they are due, until the app closes.
        /// While an alert is up only a typed line, its answer, is taken.
        /// </summary>
        public void Run(TextReader keys)
        {
            var lines = new BlockingCollection<string>();
            new Thread(() => {
                string line;
                while ((line = keys.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            Type("");
            while (!Closed)
            {
                var wait = Alert != null || clocks.Count == 0 ? Timeout.InfiniteTimeSpan : clocks.Min(c => c.Due) - DateTime.UtcNow;
                if (lines.TryTake(out var typed, wait < TimeSpan.Zero ? TimeSpan.Zero : wait))
                {
                    Type(typed);
                }
                else if (lines.IsCompleted)
                {
                    Close();
                }
                else
                {
                    foreach (var clock in clocks.Where(c => c.Due <= DateTime.UtcNow).ToList())
                    {
                        Fire(clock);
                    }
                }
            }
        }

        /// <summary>
        /// One second passes: every timer fires once, unless an alert is up.
        /// </summary>
        public void Tick()
        {
            foreach (var clock in clocks.ToList())
            {
                if (Alert == null)
                {
                    Fire(clock);
                }
            }
        }

        public void Type(string line)
        {
            var words = line.Trim().Split(' ');
            if (Alert != null)
            {
                var alert = Alert;
                Alert = null;
                // Any line other than the exact accept text answers the alert as false, the result
                // a cancel tap gives. That includes an empty line or text matching neither button.
                alert.SetResult(line.Trim() == alert.Accept);
            }
            else if (words[0] == "quit")
            {
                Close();
            }
            else if (words[0] == "back")
            {
                if (!App.MainPage.SendBackButtonPressed())
                {
                    Close();
                }
            }
            else if (words[0] == "tap" || words[0] == "press" || words[0] == "release")
            {
                var buttons = new Dictionary<string, Button>();
                Show(App.MainPage, new StringBuilder(), buttons);
                if (words.Length != 2 || !buttons.ContainsKey(words[1]) || !buttons[words[1]].IsEnabled)
                {
                    screen.WriteLine("no enabled button " + words.Last() + " on the screen");
                }
                else
                {
                    IButtonController button = buttons[words[1]];
                    if (words[0] != "release")
                    {
                        button.SendPressed();
                    }
                    if (words[0] != "press")
                    {
                        button.SendReleased();
                        button.SendClicked();
                    }
                }
            }
            else if (words[0] != "")
            {
                screen.WriteLine("commands: tap NAME, press NAME, release NAME, back, quit");
            }
            if (!Closed)
            {
                var text = new StringBuilder();
                Show(App.MainPage, text, new Dictionary<string, Button>());
                if (Alert != null)
                {
                    text.AppendLine("ALERT " + Alert.Title + "\n" + Alert.Message + "\n" + string.Join(" ", new[] { Alert.Accept, Alert.Cancel }.Where(b => b != null).Select(b => "[" + b + "]")));
                }
                screen.Write(text);
            }
        }

        void Show(Element element, StringBuilder text, Dictionary<string, Button> buttons)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is Label label)
            {
                text.AppendLine(label.Text);
            }
            else if (element is Image image)
            {
                text.AppendLine("[" + (image.Source as FileImageSource)?.File + "]");
            }
            else if (element is Button button)
            {
                buttons[button.StyleId] = button;
                var colour = button.BackgroundColor == Color.White ? "" : button.BackgroundColor == Color.Red ? " red" : button.BackgroundColor == Color.Green ? " green" : " " + button.BackgroundColor.ToHex();
                text.AppendLine(button.StyleId + " (" + (button.Text != "" ? button.Text : (button.ImageSource as FileImageSource)?.File) + ")" + colour + (button.IsEnabled ? "" : " disabled"));
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Show(child, text, buttons);
            }
        }

        void Fire(Clock clock)
        {
            clock.Due = DateTime.UtcNow + clock.Interval;
            if (!clock.Callback())
            {
                clocks.Remove(clock);
            }
        }

        void Close()
        {
            Closed = true;
            App.SendSleep();
            screen.WriteLine("the app is closed");
        }

        /// <summary>
        /// This is false on every thread, while a device reports true off its UI thread.
        /// </summary>
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => "Phone";

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        /// <summary>
        /// Runs the action at once on the calling thread, unlike a device, which queues it to run
        /// later on the UI thread.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();

        /// <summary>
        /// The timer is only recorded, and it never fires by itself as a device timer does. It
        /// fires only when Run or Tick calls Fire on it.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => clocks.Add(new Clock { Interval = interval, Callback = callback, Due = DateTime.UtcNow + interval });

        /// <summary>
        /// Only prints the address. Nothing is opened, unlike a device, which hands the address to
        /// the browser.
        /// </summary>
        public void OpenUriAction(Uri uri) => screen.WriteLine("the browser opens " + uri);

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(file))
            {
                return Task.FromResult<IDictionary<string, object>>(null);
            }
            using (var stream = File.OpenRead(file))
            {
                return Task.FromResult((IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var stream = File.Create(file))
            {
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Throws, unlike a device, which returns the ticker that drives animations. Anything that
        /// starts an animation fails here.
        /// </summary>
        public Ticker CreateTicker() => throw new NotImplementedException();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => throw new NotImplementedException();

        public string GetMD5Hash(string input) => throw new NotImplementedException();

        // The phone has one text size; the page sets its own sizes.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => throw new NotImplementedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotImplementedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotImplementedException();

        public void QuitApplication() => throw new NotImplementedException();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotImplementedException();

        class Clock
        {
            public TimeSpan Interval;
            public Func<bool> Callback;
            public DateTime Due;
        }

        /// <summary>
        /// The phone's own navigation under the root page: popping the last page closes the app.
        /// </summary>
        class PhoneNavigation : NavigationProxy
        {
            readonly Phone phone;

            public PhoneNavigation(Phone phone)
            {
                this.phone = phone;
            }

            protected override Task<Page> OnPopAsync(bool animated)
            {
                phone.Close();
                return Task.FromResult<Page>(null);
            }
        }
    }
}
