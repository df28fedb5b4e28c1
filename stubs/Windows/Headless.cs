// Stand-in for the Windows app platform, headless (not the platform itself): the UI thread, the
// screen on standard output and the user on standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace Headless
{
    /// <summary>
    /// The one UI thread: handlers, timer ticks and await continuations run from its queue. Its clock
    /// is virtual: time moves on only while a stand-in has busy work scheduled (a sound playing,
    /// speech being heard), and stands still while the program waits for the user.
    /// </summary>
    public sealed class UiThread : SynchronizationContext
    {
        // After the input has ended, how long an idle UI thread waits for a pending await, such as
        // a web request, to post back before the window closes.
        private const int SettleMilliseconds = 1000;
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<(long Due, long Order, bool Busy, Action Act)> scheduled = new List<(long, long, bool, Action)>();
        private readonly Queue<string> spoken = new Queue<string>();
        private long now;
        private long order;
        private bool ended;
        private TaskCompletionSource<string> hearing;

        internal UiThread()
        {
            Current = this;
        }

        public static new UiThread Current { get; private set; }

        public override void Post(SendOrPostCallback d, object state)
        {
            this.Enqueue(() => d(state));
        }

        internal void Enqueue(Action action)
        {
            lock (this.queue)
            {
                this.queue.Enqueue(action);
                Monitor.Pulse(this.queue);
            }
        }

        internal void Schedule(double milliseconds, bool busy, Action action)
        {
            this.scheduled.Add((this.now + (long)milliseconds, this.order++, busy, action));
        }

        /// <summary>Busy work of a stand-in: completes after that much virtual time.</summary>
        public Task Delay(int milliseconds)
        {
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            this.Schedule(milliseconds, true, done.SetResult);
            return done.Task;
        }

        /// <summary>The microphone listens: it hears the next line that the user speaks.</summary>
        public Task<string> Listen()
        {
            if (this.spoken.Count > 0)
            {
                return Task.FromResult(this.spoken.Dequeue());
            }
            this.hearing = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            return this.hearing.Task;
        }

        /// <summary>Ends the listening with what was heard, or cancels it where that is null.</summary>
        public void Hear(string heard)
        {
            TaskCompletionSource<string> listening = this.hearing;
            this.hearing = null;
            if (heard == null)
            {
                listening?.TrySetCanceled();
            }
            else
            {
                listening?.TrySetResult(heard);
            }
        }

        /// <summary>The user speaks: the microphone keeps it for its next listening.</summary>
        internal void Speak(string line)
        {
            if (this.hearing == null)
            {
                this.spoken.Enqueue(line);
            }
            this.Hear(line);
        }

        internal void Run()
        {
            while (true)
            {
                Action next = null;
                bool busy = this.scheduled.Any(s => s.Busy);
                lock (this.queue)
                {
                    if (this.queue.Count == 0 && this.ended && this.hearing == null && !busy)
                    {
                        Monitor.Wait(this.queue, SettleMilliseconds);
                    }
                    if (this.queue.Count > 0)
                    {
                        next = this.queue.Dequeue();
                    }
                }
                // Shown only once the next work is chosen, so that the user acts as soon as the
                // program waits, before an await of another thread can post back.
                Screen.Flush();
                if (next == null && this.hearing == null && busy)
                {
                    var first = this.scheduled.MinBy(s => (s.Due, s.Order));
                    this.scheduled.Remove(first);
                    this.now = first.Due;
                    next = first.Act;
                }
                if (next == null)
                {
                    // The program waits for the user. Once the input has ended, the window closes.
                    string line = this.ended ? null : Console.ReadLine();
                    if (line == null && this.ended)
                    {
                        return;
                    }
                    this.ended = line == null;
                    next = () =>
                    {
                        if (line != null)
                        {
                            User.Act(line);
                        }
                    };
                }
                next();
            }
        }
    }

    /// <summary>
    /// The screen: a line for each change of a named element's shown text, visibility or opacity,
    /// read after each piece of work of the UI thread, and for each visual state and sound.
    /// </summary>
    public static class Screen
    {
        private static readonly Dictionary<string, string> shown = new Dictionary<string, string>();

        internal static void Clear()
        {
            shown.Clear();
        }

        internal static void Print(string line)
        {
            Flush();
            Console.WriteLine(line);
        }

        internal static void Flush()
        {
            foreach (FrameworkElement element in Window.Current.Content?.Descendants() ?? Enumerable.Empty<FrameworkElement>())
            {
                if (element.Name != null)
                {
                    Show(element.Name + ".Visibility", element.Visibility.ToString(), "Visible");
                    Show(element.Name + ".Opacity", element.Opacity.ToString("0.##", CultureInfo.InvariantCulture), "1");
                    Show(element.Name + ".Text", element.Shown ?? string.Empty, string.Empty);
                }
            }
        }

        private static void Show(string what, string value, string initial)
        {
            if (value != (shown.TryGetValue(what, out string last) ? last : initial))
            {
                shown[what] = value;
                Console.WriteLine(what + " = " + value);
            }
        }
    }

    /// <summary>
    /// The user: a line is an action on the window (/click NAME, /select NAME INDEX, /tap X Y,
    /// /resize W H, /blur NAME), or else speech for the microphone.
    /// </summary>
    public static class User
    {
        public static void Act(string line)
        {
            string[] words = line.Split(' ');
            Window window = Window.Current;
            switch (words[0])
            {
                case "/click":
                    ((Button)window.Content.FindName(words[1])).RaiseClick();
                    break;
                case "/select":
                    ((Selector)window.Content.FindName(words[1])).Select(int.Parse(words[2]));
                    break;
                case "/tap":
                    window.CoreWindow.RaisePointerPressed(new Point(double.Parse(words[1]), double.Parse(words[2])));
                    break;
                case "/resize":
                    window.Resize(double.Parse(words[1]), double.Parse(words[2]));
                    break;
                case "/blur":
                    ((FrameworkElement)window.Content.FindName(words[1])).RaiseLostFocus();
                    break;
                default:
                    UiThread.Current.Speak(line);
                    break;
            }
        }
    }
}
