// Stands in for the Windows Phone runtime (Silverlight's System.Windows): only what src/ and its
// XAML use, with a small XAML loader and the UI thread's queue.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs { }
    public class ApplicationUnhandledExceptionEventArgs : EventArgs { public bool Handled { get; set; } }
    public class Settings { public bool EnableFrameRateCounter { get; set; } }
    public class SilverlightHost { public Settings Settings { get; } = new Settings(); }

    public static class MessageBox
    {
        /// <summary>
        /// Prints the text and returns at once, where the phone shows a modal box and waits for the
        /// user.
        /// </summary>
        public static void Show(string text) => Console.WriteLine("message: " + text);
    }

    public class FrameworkElement
    {
        // The view's elements by their x:Name, in the order of its XAML.
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public Visibility Visibility { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public Dispatcher Dispatcher { get; } = new Dispatcher();
        public event EventHandler<RoutedEventArgs> Loaded;

        public object FindName(string name) => Names.TryGetValue(name, out object element) ? element : Parent?.FindName(name);

        internal void OnLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public FrameworkElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        // The phone's dark theme.
        public Dictionary<string, object> Resources { get; } = new Dictionary<string, object> { { "PhoneLightThemeVisibility", Visibility.Collapsed } };

        public Application() => Current = this;

        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e) => UnhandledException?.Invoke(this, e);

        // The XAML loader: the root's attributes and children apply to the component, every other
        // element is made from the type of its name.
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            // The XAML is read from a file in the program's folder, named by the part after
            // "component/", not from the assembly's resources. Attribute values go only through
            // Enum.Parse or Convert.ChangeType, without XAML's markup extensions or type
            // converters.
            string file = resourceLocator.OriginalString.Split("component/")[1];
            Apply(component, XElement.Load(Path.Combine(AppContext.BaseDirectory, file)), component);
        }

        static void Apply(object component, XElement element, object target)
        {
            Type type = target.GetType();
            foreach (XAttribute a in element.Attributes())
            {
                if (a.Name == XamlNamespace + "Name")
                    ((FrameworkElement)component).Names[a.Value] = target;
                else if (a.Name.Namespace != XNamespace.None)
                    continue;
                else if (type.GetEvent(a.Name.LocalName) is EventInfo ev)
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, component, a.Value));
                else if (type.GetProperty(a.Name.LocalName) is PropertyInfo p && p.CanWrite)
                {
                    Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    p.SetValue(target, t.IsEnum ? Enum.Parse(t, a.Value) : Convert.ChangeType(a.Value, t, CultureInfo.InvariantCulture));
                }
            }

            foreach (XElement child in element.Elements())
            {
                // A property element (Owner.Property) sets that property, or adds to it where it is a
                // list; any other child goes into Children, or else Content.
                string[] owner = child.Name.LocalName.Split('.');
                PropertyInfo p = type.GetProperty(owner.Length == 2 ? owner[1] : type.GetProperty("Children") != null ? "Children" : "Content");
                foreach (XElement item in owner.Length == 2 ? child.Elements() : new[] { child })
                {
                    object value = Activator.CreateInstance(typeof(Application).Assembly.GetTypes().First(t => t.Name == item.Name.LocalName));
                    if (value is FrameworkElement made)
                        made.Parent = target as FrameworkElement;
                    Apply(component, item, value);
                    if (p.GetValue(target) is IList list)
                        list.Add(value);
                    else
                        p.SetValue(target, value);
                }
            }
        }

        internal static readonly XNamespace XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        /// <summary>
        /// One static queue serves every Dispatcher instance, and its work runs only while Run is
        /// called. On the phone, the UI thread drains its own dispatcher by itself.
        /// </summary>
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public void BeginInvoke(Action work) => queue.Add(work);

        // Runs the queued work on this thread, the UI thread, for that time. An exception goes to
        // Application.UnhandledException and, unless handled there, on up.
        public static void Run(TimeSpan time)
        {
            DateTime end = DateTime.Now + time;
            while (queue.TryTake(out Action work, (int)Math.Max(0, (end - DateTime.Now).TotalMilliseconds)))
            {
                try
                {
                    work();
                }
                catch (Exception)
                {
                    ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs();
                    Application.Current.OnUnhandledException(e);
                    if (!e.Handled)
                        throw;
                }
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement { public List<FrameworkElement> Children { get; } = new List<FrameworkElement>(); }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class TextBlock : FrameworkElement { public string Text { get; set; } }

    public class Image : FrameworkElement
    {
        public event EventHandler<Input.MouseButtonEventArgs> MouseLeftButtonUp;

        internal void Tap() => MouseLeftButtonUp?.Invoke(this, new Input.MouseButtonEventArgs());
    }

    public class RadioButton : FrameworkElement
    {
        bool? isChecked;

        public object Content { get; set; }
        public event EventHandler<RoutedEventArgs> Checked;

        // Set to true, it unchecks the other RadioButtons of its parent and raises Checked.
        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                if (value != true)
                    return;
                if (Parent is Panel panel)
                    foreach (RadioButton other in panel.Children.OfType<RadioButton>().Where(r => r != this))
                        other.IsChecked = false;
                Checked?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement { }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Ink { }
namespace System.Windows.Media.Animation { }

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }
    public class NavigationFailedEventArgs : EventArgs { }

    public class NavigationService
    {
        public bool Navigate(Uri source) => ((Microsoft.Phone.Controls.PhoneApplicationFrame)Application.Current.RootVisual).Navigate(source);
    }
}

namespace System.IO.IsolatedStorage
{
    // Values are kept as text, a "key=value" line each, in a file in the program's folder.
    public class IsolatedStorageSettings : Dictionary<string, object>
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "ApplicationSettings.txt");

        public static IsolatedStorageSettings ApplicationSettings { get; } = Load();

        static IsolatedStorageSettings Load()
        {
            IsolatedStorageSettings settings = new IsolatedStorageSettings();
            if (File.Exists(file))
                foreach (string[] pair in File.ReadAllLines(file).Select(line => line.Split('=', 2)))
                    settings[pair[0]] = pair[1];
            return settings;
        }

        public bool Contains(string key) => ContainsKey(key);

        /// <summary>
        /// Save writes each value's ToString text, and Load gives every value back as a string. The
        /// phone's settings keep each value's type across restarts.
        /// </summary>
        public void Save() => File.WriteAllLines(file, this.Select(p => p.Key + "=" + p.Value));
    }
}
