// Stand-in for the Windows app platform's XAML UI (Windows.UI.Xaml), headless: elements keep the
// platform's defaults and raise its events, with no layout engine and no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Headless;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        /// <summary>Runs the UI thread: launches the application, and returns when the window closes.</summary>
        public static void Start(Action<object> callback)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            var thread = new UiThread();
            SynchronizationContext.SetSynchronizationContext(thread);
            Window.Current = new Window();
            Screen.Clear();
            // The stub passes null to the callback, while the platform passes an
            // ApplicationInitializationCallbackParams object, so a callback here must not read its
            // argument.
            callback(null);
            thread.Enqueue(() => Current.OnLaunched(new LaunchActivatedEventArgs()));
            thread.Run();
            SynchronizationContext.SetSynchronizationContext(previous);
        }

        protected virtual void OnLaunched(LaunchActivatedEventArgs args)
        {
        }

        /// <summary>Builds the component's tree from its markup, which the XAML build embeds under the file's name.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            using Stream markup = component.GetType().Assembly.GetManifestResourceStream(Path.GetFileName(resourceLocator.AbsolutePath));
            Build(XElement.Load(markup), component, component);
        }

        private static object Build(XElement node, object target, object component)
        {
            target ??= Activator.CreateInstance(typeof(Window).Assembly.GetTypes().First(t => t.Name == node.Name.LocalName && t.Namespace.StartsWith("Windows.UI.Xaml")));
            // Markup extensions and the attributes of layout, which has no stand-in, are left out.
            foreach (XAttribute attribute in node.Attributes().Where(a => !a.IsNamespaceDeclaration && !a.Value.StartsWith("{")))
            {
                string name = attribute.Name.LocalName;
                EventInfo handler = target.GetType().GetEvent(name);
                PropertyInfo property = target.GetType().GetProperty(name);
                if (name == "Name")
                {
                    component.GetType().GetField(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(component, target);
                }
                if (handler != null)
                {
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, component, attribute.Value));
                }
                else if (property != null)
                {
                    property.SetValue(target, Parse(attribute.Value, property.PropertyType));
                }
            }
            foreach (XElement child in node.Elements())
            {
                string[] parts = child.Name.LocalName.Split('.');
                if (parts.Length == 2)
                {
                    // A property element, such as VisualStateManager.VisualStateGroups
                    var items = (IList)target.GetType().GetProperty(parts[1], BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
                    foreach (XElement item in child.Elements())
                    {
                        items.Add(Build(item, null, component));
                    }
                }
                else if (target is VisualStateGroup group)
                {
                    group.States.Add((VisualState)Build(child, null, component));
                }
                else
                {
                    var element = (FrameworkElement)Build(child, null, component);
                    element.Parent = (FrameworkElement)target;
                    element.Parent.Tree.Add(element);
                }
            }
            return target;
        }

        private static object Parse(string value, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }
            if (type == typeof(double))
            {
                return double.Parse(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Thickness))
            {
                double[] sides = value.Split(',').Select(side => double.Parse(side, CultureInfo.InvariantCulture)).ToArray();
                return new Thickness { Left = sides[0], Top = sides[1 % sides.Length], Right = sides[2 % sides.Length], Bottom = sides[3 % sides.Length] };
            }
            return value;
        }
    }

    public sealed class Window
    {
        private FrameworkElement content;

        public static Window Current { get; internal set; }

        /// <summary>A landscape window until the user resizes it.</summary>
        public Rect Bounds { get; private set; } = new Rect(0, 0, 1366, 768);

        public CoreWindow CoreWindow { get; } = new CoreWindow();

        public event EventHandler<WindowSizeChangedEventArgs> SizeChanged;

        public FrameworkElement Content
        {
            get
            {
                return this.content;
            }
            set
            {
                this.content = value;
                UiThread.Current.Enqueue(() =>
                {
                    foreach (FrameworkElement element in value.Descendants())
                    {
                        element.RaiseLoaded();
                    }
                });
            }
        }

        /// <summary>Headless, the window is shown from the start.</summary>
        public void Activate()
        {
        }

        internal void Resize(double width, double height)
        {
            this.Bounds = new Rect(0, 0, width, height);
            this.SizeChanged?.Invoke(this, new WindowSizeChangedEventArgs());
        }
    }

    public class FrameworkElement
    {
        internal readonly List<FrameworkElement> Tree = new List<FrameworkElement>();
        internal FrameworkElement Parent;
        internal double Left;

        public event EventHandler<RoutedEventArgs> Loaded;

        public event EventHandler<RoutedEventArgs> LostFocus;

        public string Name { get; set; }

        public Visibility Visibility { get; set; }

        public double Opacity { get; set; } = 1;

        public double Width { get; set; } = double.NaN;

        public double Height { get; set; } = double.NaN;

        public double MinWidth { get; set; }

        public double MaxWidth { get; set; } = double.PositiveInfinity;

        public Thickness Margin { get; set; }

        /// <summary>With no layout engine, the height that was set, else 0.</summary>
        public double ActualHeight => double.IsNaN(this.Height) ? 0 : this.Height;

        internal List<VisualStateGroup> VisualStateGroups { get; } = new List<VisualStateGroup>();

        internal virtual string Shown => null;

        public object FindName(string name)
        {
            return this.Descendants().FirstOrDefault(element => element.Name == name);
        }

        internal IEnumerable<FrameworkElement> Descendants()
        {
            return this.Tree.SelectMany(child => child.Descendants()).Prepend(this);
        }

        internal void RaiseLoaded()
        {
            this.Loaded?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>The element loses the focus: LostFocus bubbles up through its ancestors.</summary>
        internal void RaiseLostFocus()
        {
            for (FrameworkElement element = this; element != null; element = element.Parent)
            {
                // Every ancestor's handler gets the element that lost the focus as its sender. The
                // platform instead passes the element whose handler runs and gives the origin in
                // the arguments' OriginalSource, which this stub's RoutedEventArgs lacks.
                element.LostFocus?.Invoke(this, new RoutedEventArgs());
            }
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public struct Thickness
    {
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;
    }

    public class RoutedEventArgs
    {
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
    }

    public class DispatcherTimer
    {
        // Counts the starts and stops, so that a tick scheduled before the last of them is dropped.
        private int run;

        public event EventHandler<object> Tick;

        public TimeSpan Interval { get; set; }

        public void Start()
        {
            this.Next(++this.run);
        }

        public void Stop()
        {
            ++this.run;
        }

        private void Next(int current)
        {
            // Ticks are idle work on the virtual clock. They come only while busy work, such as a
            // sound or a recognition, moves the clock, and none come while the microphone listens,
            // whereas the platform's timer ticks in real time.
            UiThread.Current.Schedule(this.Interval.TotalMilliseconds, false, () =>
            {
                if (current == this.run)
                {
                    this.Next(current);
                    this.Tick?.Invoke(this, null);
                }
            });
        }
    }

    public class VisualStateGroup
    {
        public string Name { get; set; }

        internal List<VisualState> States { get; } = new List<VisualState>();

        internal VisualState CurrentState { get; set; }
    }

    public class VisualState
    {
        public string Name { get; set; }
    }

    public static class VisualStateManager
    {
        /// <summary>Makes the named state current in the group of the control's markup that holds it.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            foreach (VisualStateGroup group in control.Descendants().SelectMany(element => element.VisualStateGroups))
            {
                VisualState state = group.States.Find(s => s.Name == stateName);
                if (state != null)
                {
                    if (group.CurrentState != state)
                    {
                        group.CurrentState = state;
                        Screen.Print("state " + stateName);
                    }
                    return true;
                }
            }
            return false;
        }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public class Control : FrameworkElement
    {
    }

    public class UserControl : Control
    {
    }

    public class Page : UserControl
    {
    }

    public class Border : FrameworkElement
    {
    }

    public class Panel : FrameworkElement
    {
        public List<FrameworkElement> Children => this.Tree;
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
        // Headless, the children show as a row of block characters, one step for each 5 px of height.
        internal override string Shown => string.Concat(this.Children.Select(child => "▁▂▃▄▅▆▇█"[(int)Math.Clamp(child.ActualHeight / 5, 0, 7)]));

        public static void SetLeft(FrameworkElement element, double length)
        {
            element.Left = length;
        }
    }

    public class Button : Control
    {
        public event EventHandler<RoutedEventArgs> Click;

        internal void RaiseClick()
        {
            this.Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class ListBox : Selector
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class TextBlock : FrameworkElement
    {
        public List<Run> Inlines { get; } = new List<Run>();

        public Thickness Padding { get; set; }

        public string Text
        {
            get
            {
                return string.Concat(this.Inlines.Select(run => run.Text));
            }
            set
            {
                // Each text that is set is shown, even where another replaces it in the same work.
                Screen.Flush();
                this.Inlines.Clear();
                this.Inlines.Add(new Run { Text = value });
            }
        }

        // Runs in another colour than the theme's white text show highlighted, between asterisks.
        internal override string Shown => string.Concat(this.Inlines.Select(run => run.Foreground == null || run.Foreground.Color == Colors.White ? run.Text : "*" + run.Text + "*"));
    }

    public class MediaElement : FrameworkElement
    {
        private Uri source;
        private string sound;

        public event EventHandler<RoutedEventArgs> CurrentStateChanged;

        public event EventHandler<RoutedEventArgs> MediaEnded;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public Uri Source
        {
            get
            {
                return this.source;
            }
            set
            {
                this.source = value;
                // Setting the source only records its name for the screen and does not start
                // playback. The platform's MediaElement plays a new source at once while AutoPlay
                // is true, as it is by default.
                this.sound = value.OriginalString;
            }
        }

        public void SetSource(Stream stream, string mimeType)
        {
            this.sound = Path.GetFileName((stream as FileStream)?.Name);
            // The stream is closed at once and mimeType is ignored, while the platform's element
            // reads from the stream it is given, an IRandomAccessStream there, as it plays.
            stream.Dispose();
        }

        /// <summary>Plays on the stand-in speaker (the screen); its end is raised later on the UI thread.</summary>
        public void Play()
        {
            Screen.Print("sound " + this.sound);
            // Every sound ends 100 ms of virtual time later whatever its length, with one
            // CurrentStateChanged just before MediaEnded, and MediaFailed is never raised. The
            // platform's element raises CurrentStateChanged at each change, such as opening,
            // playing and stopping, and plays for the media's length.
            UiThread.Current.Schedule(100, true, () =>
            {
                this.CurrentStateChanged?.Invoke(this, new RoutedEventArgs());
                this.MediaEnded?.Invoke(this, new RoutedEventArgs());
            });
        }
    }
}

namespace Windows.UI.Xaml.Controls.Primitives
{
    public class Selector : Control
    {
        private object itemsSource;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public object ItemsSource
        {
            get
            {
                return this.itemsSource;
            }
            set
            {
                this.itemsSource = value;
                this.SelectedItem = null;
            }
        }

        public object SelectedItem { get; set; }

        internal override string Shown => this.itemsSource == null ? null : string.Join(" | ", ((IEnumerable)this.itemsSource).Cast<object>());

        /// <summary>The user picks the item at that index; where there is none, nothing happens.</summary>
        internal void Select(int index)
        {
            object item = ((IEnumerable)this.itemsSource ?? Array.Empty<object>()).Cast<object>().ElementAtOrDefault(index);
            if (item != null)
            {
                this.SelectedItem = item;
                this.SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }
    }
}

namespace Windows.UI.Xaml.Documents
{
    public class Run
    {
        public string Text { get; set; }

        public SolidColorBrush Foreground { get; set; }
    }
}

namespace Windows.UI.Xaml.Media
{
    public class SolidColorBrush
    {
        public SolidColorBrush(Color color)
        {
            this.Color = color;
        }

        public Color Color { get; }
    }
}

namespace Windows.UI.Xaml.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public SolidColorBrush Fill { get; set; }
    }
}
