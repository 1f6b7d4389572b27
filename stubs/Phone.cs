// Stands in for the Windows Phone runtime (Microsoft.Phone and its toolkit): only what src/ and its
// XAML use, and a console phone that starts the app and turns typed lines into the user's taps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PregCalc;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : FrameworkElement
    {
        readonly Stack<PhoneApplicationPage> left = new Stack<PhoneApplicationPage>();

        public object Content { get; set; }
        public bool CanGoBack => left.Count > 0;
        public event EventHandler<NavigationEventArgs> Navigated;
        /// <summary>
        /// NavigationFailed is never raised by this stub; the phone raises it when a navigation
        /// fails, while here a bad Uri throws out of Navigate.
        /// </summary>
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        // Makes the page class that the view's x:Class names and shows it.
        public bool Navigate(Uri source)
        {
            // Navigation here is synchronous: the page is built and shown before Navigate returns,
            // which always returns true. On the phone, Navigate only starts an asynchronous
            // navigation, and the page appears later.
            string file = Path.Combine(AppContext.BaseDirectory, source.OriginalString.TrimStart('/'));
            string pageClass = XElement.Load(file).Attribute(Application.XamlNamespace + "Class").Value;
            if (Content is PhoneApplicationPage page)
                left.Push(page);
            Show((PhoneApplicationPage)Activator.CreateInstance(GetType().Assembly.GetType(pageClass)));
            return true;
        }

        public void GoBack() => Show(left.Pop());

        internal void Show(PhoneApplicationPage page)
        {
            Content = page;
            NavigationEventArgs e = new NavigationEventArgs();
            Navigated?.Invoke(this, e);
            page.Show(e);
        }
    }

    public class PhoneApplicationPage : FrameworkElement
    {
        public object Content { get; set; }
        public ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; } = new NavigationService();

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }

        internal void Show(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
            OnLoaded();
        }
    }

    public class NotifyEventArgs : EventArgs { public string Value { get; set; } }

    public class WebBrowser : FrameworkElement
    {
        public bool IsScriptEnabled { get; set; }
        public string Html { get; private set; }
        public string ScriptCall { get; private set; }
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationEventArgs> LoadCompleted;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        public void NavigateToString(string html)
        {
            // Both events fire at once inside this call, with no page rendered and no script run.
            // The phone's browser renders the HTML and raises them asynchronously.
            Html = html;
            Navigated?.Invoke(this, new NavigationEventArgs());
            LoadCompleted?.Invoke(this, new NavigationEventArgs());
        }

        /// <summary>
        /// No script runs. The call is only recorded as text and null is returned, whereas the
        /// phone runs the named function in the page and returns its result.
        /// </summary>
        public object InvokeScript(string scriptName, params string[] args)
        {
            ScriptCall = scriptName + "(" + string.Join(", ", args) + ")";
            return null;
        }

        // The page's script calls window.external.notify(value).
        internal void Notify(string value) => ScriptNotify?.Invoke(this, new NotifyEventArgs { Value = value });
    }

    public class DateTimeValueChangedEventArgs : EventArgs
    {
        public DateTime? OldDateTime { get; set; }
        public DateTime? NewDateTime { get; set; }
    }

    public class DatePicker : FrameworkElement
    {
        DateTime? value;

        public event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;

        public DateTime? Value
        {
            get { return value; }
            set
            {
                if (this.value == value)
                    return;
                DateTimeValueChangedEventArgs e = new DateTimeValueChangedEventArgs { OldDateTime = this.value, NewDateTime = value };
                this.value = value;
                ValueChanged?.Invoke(this, e);
            }
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        /// <summary>
        /// Activated and Deactivated are never raised in this stub; only Launching and Closing have
        /// raisers.
        /// </summary>
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void Launch() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void Close() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public class ApplicationBarStateChangedEventArgs : EventArgs { public bool IsMenuVisible { get; set; } }

    public class ApplicationBar
    {
        public double Opacity { get; set; }
        public List<ApplicationBarMenuItem> MenuItems { get; } = new List<ApplicationBarMenuItem>();
        public event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;

        internal void ShowMenu(bool visible) => StateChanged?.Invoke(this, new ApplicationBarStateChangedEventArgs { IsMenuVisible = visible });
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler<EventArgs> Click;

        internal void Tap() => Click?.Invoke(this, EventArgs.Empty);
    }
}

namespace Microsoft.Phone.Tasks
{
    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }

        // The mail app returns to the page.
        public void Show()
        {
            Console.WriteLine("mail to " + To + ", subject: " + Subject);
            Phone.App.RootFrame.Show(Phone.Page);
        }
    }

    public class WebBrowserTask
    {
        public string URL { get; set; }

        /// <summary>
        /// Only prints the address, where the phone opens it in the web browser.
        /// </summary>
        public void Show() => Console.WriteLine("browser: " + URL);
    }
}

namespace Microsoft.Phone
{
    // The console phone: starts the app as the phone's manifest would, then takes typed lines.
    public static class Phone
    {
        public static App App { get; private set; }
        public static PhoneApplicationPage Page => (PhoneApplicationPage)App.RootFrame.Content;
        static PhoneApplicationService Service => App.ApplicationLifetimeObjects.OfType<PhoneApplicationService>().First();

        public static void Main()
        {
            Start();
            string line;
            while ((line = Console.ReadLine()) != null && Type(line)) { }
        }

        public static void Start()
        {
            App = new App();
            Service.Launch();
            Run(() => App.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative)));
        }

        // Handles one typed line as the user's tap; false once Back has closed the app.
        public static bool Type(string line)
        {
            string[] words = line.Split(' ');
            if (words[0] == "back" && !App.RootFrame.CanGoBack)
            {
                Service.Close();
                return false;
            }
            Run(() =>
            {
                object element = words.Length > 1 ? Page.FindName(words[1]) : null;
                if (words[0] == "tap" && element is RadioButton radio)
                    radio.IsChecked = true;
                else if (words[0] == "tap" && element is Image image)
                    image.Tap();
                else if (words[0] == "tap")
                    Page.ApplicationBar.MenuItems.First(m => m.Text == words[1]).Tap();
                else if (words[0] == "pick")
                {
                    // The picker's page returns, so the page is shown again.
                    ((DatePicker)element).Value = DateTime.ParseExact(words[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    App.RootFrame.Show(Page);
                }
                else if (words[0] == "menu")
                    Page.ApplicationBar.ShowMenu(words[1] == "open");
                else if (words[0] == "notify")
                    Page.Names.Values.OfType<WebBrowser>().First().Notify(line.Substring("notify ".Length));
                else if (words[0] == "back")
                    App.RootFrame.GoBack();
            });
            return true;
        }

        // Runs the queued work for 1.5 s, then prints the screen.
        static void Run(Action work)
        {
            new Dispatcher().BeginInvoke(work);
            Dispatcher.Run(TimeSpan.FromSeconds(1.5));
            Console.WriteLine("[" + Page.GetType().Name + "]");
            foreach (KeyValuePair<string, object> named in Page.Names)
                if (named.Value is FrameworkElement element && Visible(element))
                    Console.WriteLine(named.Key + ": " + Shown(element));
            if (Page.ApplicationBar != null)
                Console.WriteLine("app bar opacity: " + Page.ApplicationBar.Opacity.ToString(CultureInfo.InvariantCulture));
        }

        static bool Visible(FrameworkElement element) => element == null || element.Visibility == Visibility.Visible && Visible(element.Parent);

        static string Shown(FrameworkElement element)
        {
            switch (element)
            {
                case TextBlock text: return text.Text;
                case RadioButton radio: return (radio.IsChecked == true ? "(x) " : "( ) ") + radio.Content;
                case DatePicker picker: return picker.Value?.ToString("yyyy-MM-dd");
                case WebBrowser browser: return Regex.Match(browser.Html ?? "", "<title>(.*)</title>").Groups[1].Value + " " + browser.ScriptCall;
                default: return "";
            }
        }
    }
}
