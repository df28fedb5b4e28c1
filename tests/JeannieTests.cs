/*
 * Runs the Jeannie app end to end against a local assistant service. The static constructor points
 * JEANNIE_SERVICE at port 5123, starts Assistant.Main on a background thread and waits until it
 * answers, so every test shares one server. Each test launches the app's entry point through Run,
 * feeding typed lines or UI-thread actions as the program asks for input. It then checks the
 * printed screen lines with InOrder, or reads the final tree through Find. Runs turns off parallel
 * test runs, so the changed variable and Window.Current are never shared by two tests at once.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Jeannie;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xunit;
using static Runs;

/// <summary>Jeannie, started as its program is, with the assistant stand-in answering.</summary>
public class JeannieTests
{
    /// <summary>
    /// Tests append the reply's URL-encoded text, with its punctuation gone, as in
    /// You%20said%20hi%20what.
    /// </summary>
    private const string Speak = "sound http://tts-service.example/mashape/text-to-speech/speak?text=";

    static JeannieTests()
    {
        // Tests that change this variable must put this value back, because the constructor runs
        // only once.
        Environment.SetEnvironmentVariable("JEANNIE_SERVICE", "http://localhost:5123/");
        // A background thread never keeps the test process alive. Logging at Warning keeps routine
        // server lines off the console.
        new Thread(() => Assistant.Main(new[] { "--urls", "http://localhost:5123", "--Logging:LogLevel:Default=Warning" })) { IsBackground = true }.Start();
        using var client = new HttpClient();
        // ContinueWith turns a refused connection into false rather than an exception. The loop
        // tries 100 times, 100 ms apart, about 10 s, and ends quietly if the server never answers.
        for (int i = 0; i < 100 && !client.GetAsync("http://localhost:5123/?q=up").ContinueWith(t => t.IsCompletedSuccessfully).Result; i++)
        {
            Thread.Sleep(100);
        }
    }

    private static string Launch(params object[] steps)
    {
        // Calls the entry point with no arguments, just as the program starts.
        return Run(() => typeof(MainPage).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }), steps);
    }

    [Fact]
    public void LaunchShowsThePageAndListens()
    {
        InOrder(Launch(), "StartPanel.Visibility = Collapsed", "ListenPanel.Visibility = Visible");
        Assert.IsType<MainPage>(Window.Current.Content);
    }

    [Fact]
    public void ConversationSpeaksTheReplyAndListensAgain()
    {
        // The reply keeps the punctuation on screen but drops it from the spoken text.
        InOrder(Launch("hi! what?"), "FinalResult.Text = hi! what?", "FinalResult.Text = You said hi! what?", Speak + "You%20said%20hi%20what", "ListenPanel.Visibility = Visible");
    }

    [Fact]
    public void PickingAnAlternateMakesItTheResult()
    {
        // Picked while the reply is spoken, before the next listening clears the alternates.
        string screen = Launch(() => Find<MediaElement>("speech").CurrentStateChanged += (s, e) => Headless.User.Act("/select AlternatesListBox 1"), "hello there|hello their|yellow there");
        // Index 1 is "hello their". The result changes only after the reply is spoken, and the
        // alternates clear once listening starts again.
        InOrder(screen, "FinalResult.Text = hello there", "ConfidenceText.Text = I think you might have said:", "AlternatesListBox.Text =  | hello their | yellow there", Speak + "You%20said%20hello%20there", "FinalResult.Text = hello their", "ListenPanel.Visibility = Visible", "ConfidenceText.Text = ");
    }

    /// <summary>
    /// One result gives 85%, and one alternate lowers it to 70%.
    /// </summary>
    [Theory]
    [InlineData("yes", "I am at least 85% sure you said:")]
    [InlineData("yes|yet", "I am at least 70% sure you said:")]
    public void ConfidenceFollowsTheAlternates(string speech, string confidence)
    {
        Launch(speech);
        Assert.Equal(confidence, Find<TextBlock>("ConfidenceText").Text);
    }

    [Fact]
    public void NothingUnderstoodSaysPardon()
    {
        // An empty line is speech with nothing understood.
        InOrder(Launch(string.Empty), "ThinkPanel.Visibility = Visible", Speak + "pardon", "ListenPanel.Visibility = Visible");
    }

    [Fact]
    public void CancelRestoresTheStartPanel()
    {
        // Cancelled before anything was heard: no answer and no sound.
        string screen = Launch("/click CancelButton");
        InOrder(screen, "ListenPanel.Visibility = Visible", "StartPanel.Visibility = Visible");
        Assert.DoesNotContain("CompletePanel.Visibility = Visible", screen);
        Assert.DoesNotContain("sound", screen);
        // Cancelled while the reply is spoken: no new listening.
        screen = Launch(() => Find<MediaElement>("speech").CurrentStateChanged += (s, e) => Headless.User.Act("/click CancelButton"), "hello");
        // EndsWith shows that nothing, no new listening, follows the cancel.
        Assert.EndsWith("StartPanel.Visibility = Visible\nCompletePanel.Visibility = Collapsed\nCancelButton.Visibility = Collapsed\nFinalResult.Text = cancelled\n", screen);
    }

    [Fact]
    public void StopRecognizesAndSpeakListensAgain()
    {
        // Stop with nothing heard yet gives pardon. Cancel then returns to the start panel, and
        // Speak listens again for "hey".
        InOrder(Launch("/click StopButton", "/click CancelButton", "/click SpeakButton", "hey"), "ThinkPanel.Visibility = Visible", Speak + "pardon", "StartPanel.Visibility = Visible", "ListenPanel.Visibility = Visible", Speak + "You%20said%20hey");
    }

    [Fact]
    public void OneStatePanelShowsAtATime()
    {
        var seen = new System.Collections.Generic.HashSet<string>();
        // The timer ticks on the UI thread every 50 ms while the program runs, so each assert
        // checks a live screen.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
        timer.Tick += (s, e) =>
        {
            var shown = new[] { "StartPanel", "InitPanel", "ListenPanel", "ThinkPanel", "CompletePanel" }.Where(name => Find<StackPanel>(name).Visibility == Visibility.Visible).ToArray();
            Assert.Single(shown);
            Assert.Equal(Visibility.Visible, Find<Button>("CancelButton").Visibility);
            seen.Add(shown[0]);
        };
        Launch(timer.Start, "hello there");
        // Order sorts by name. Start and Init panels never stay up long enough for a tick.
        Assert.Equal(new[] { "CompletePanel", "ListenPanel", "ThinkPanel" }, seen.Order());
    }

    [Fact]
    public void VolumeMeterFollowsTheLevel()
    {
        // "hi" is level -10, "hello" 50 and "word" 30.
        InOrder(Launch("hi hello word"), "VolumeMeter.Opacity = 0.6", "VolumeMeter.Opacity = 1", "VolumeMeter.Opacity = 0.6");
    }

    [Fact]
    public void AssistantFailureStopsTheLoop()
    {
        // Nothing listens on port 1, so the connection is refused.
        Environment.SetEnvironmentVariable("JEANNIE_SERVICE", "http://localhost:1/");
        try
        {
            string screen = Launch("hello");
            Assert.EndsWith("FinalResult.Text = System.Net.Http.HttpRequestException: Connection refused (localhost:1)\n", screen);
            Assert.Equal(Visibility.Visible, Find<StackPanel>("CompletePanel").Visibility);
            // An address with no scheme fails as an invalid operation, shown the same way.
            Environment.SetEnvironmentVariable("JEANNIE_SERVICE", "localhost/");
            Assert.Contains("FinalResult.Text = System.InvalidOperationException: An invalid request URI", Launch("hello"));
        }
        finally
        {
            // Later tests need the shared server again.
            Environment.SetEnvironmentVariable("JEANNIE_SERVICE", "http://localhost:5123/");
        }
    }
}
