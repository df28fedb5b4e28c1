/*
 * Runs the speech control's example app through Run and reads its printed screen. "state" lines
 * follow the control's visual states, "sound" lines its earcons, and "Name.Text =" lines text
 * shown by an element. Tips cycle with each listening, and the meter and scramble text are checked
 * through their printed bars and redraws. Window size tests resize through scripted steps and then
 * read sizes from the live tree.
 */
using System.Linq;
using Bing.Speech.Xaml;
using Bing.Speech.Xaml.Example;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xunit;
using static Runs;

/// <summary>The voice control, run through its example.</summary>
public class VoiceControlTests
{
    /// <summary>
    /// Asterisks mark the highlighted part of a tip in the printed text, as "#Hi#" in a tip prints
    /// as "*Hi*".
    /// </summary>
    private const string FirstTip = "TipTextBlock.Text = Say *good morning* to start the day";
    private const string SecondTip = "TipTextBlock.Text = Ask *what time is it*";

    [Fact]
    public void FollowsTheRecognizer()
    {
        string screen = Run(App.Main, "hi there");
        InOrder(screen, "sound ListeningEarcon.wav", FirstTip, "state Listening", "sound DoneListeningEarcon.wav", "state Thinking", "state Hidden", "Recognized: hi there", "state Listening");
        // Between Thinking and Hidden the meter is never redrawn.
        string thinking = screen.Substring(screen.IndexOf("state Thinking"));
        Assert.DoesNotContain("VUMeterBackgroundCanvas", thinking.Substring(0, thinking.IndexOf("state Hidden")));
    }

    [Fact]
    public void EachListeningShowsTheNextTip()
    {
        InOrder(Run(App.Main, "one", "two"), FirstTip, SecondTip, FirstTip);
    }

    [Fact]
    public void TipsHighlightTheirHashedParts()
    {
        // The tips are replaced before listening starts, and each cancel moves on to the next tip.
        string screen = Run(App.Main, () => ((SpeechRecognizerUx)Window.Current.Content).Tips = new[] { "#Hi# there", "odd # count" }, "/click CancelButton", "/click CancelButton");
        InOrder(screen, "TipTextBlock.Text = *Hi* there", "TipTextBlock.Text = odd * count*");
        // An unmatched # still splits the text, giving two runs.
        Assert.Equal(new[] { "odd ", " count" }, Find<TextBlock>("TipTextBlock").Inlines.Select(run => run.Text));
        Run(App.Main, () => ((SpeechRecognizerUx)Window.Current.Content).Tips = new[] { "#Hi# there", "a" }, "/click CancelButton");
        // A leading # gives an empty first run before the highlighted "Hi".
        Assert.Equal(new[] { string.Empty, "Hi", " there" }, Find<TextBlock>("TipTextBlock").Inlines.Select(run => run.Text));
    }

    [Fact]
    public void LiveTextReplacesTheTipAndNoTextKeepsIt()
    {
        InOrder(Run(App.Main, "what time"), FirstTip, "TipTextBlock.Text = what", "TipTextBlock.Text = what time", "state Thinking");
        string silence = Run(App.Main, string.Empty);
        // Between the first and second tip no tip text is printed, so silence leaves the tip in
        // place.
        Assert.DoesNotContain("TipTextBlock", silence.Substring(silence.IndexOf(FirstTip) + FirstTip.Length, silence.IndexOf(SecondTip) - silence.IndexOf(FirstTip) - FirstTip.Length));
    }

    [Fact]
    public void MeterDrawsTheLevelAsBars()
    {
        // 34 columns at the launch width of 1366 px; "hello" is level 50 and "is" below 0.
        InOrder(Run(App.Main, "hello is"), "VUMeterBackgroundCanvas.Text = " + new string('▁', 33) + "▅", "VUMeterBackgroundCanvas.Text = " + new string('▁', 32) + "▅▁");
    }

    [Fact]
    public void GoProcessesWhatWasHeard()
    {
        // Go with nothing said still ends in Recognized with empty text.
        InOrder(Run(App.Main, "/click GoButton"), "state Listening", "state Thinking", "state Hidden", "Recognized: ");
    }

    [Theory]
    [InlineData("/click CancelButton")]
    [InlineData("/tap 10 10")]
    [InlineData("/blur GoButton")]
    public void CancelTapAboveAndLostFocusHideIt(string action)
    {
        string screen = Run(App.Main, action);
        InOrder(screen, "state Listening", "state Hidden", "state Listening");
        // Each of these hides the control without processing anything.
        Assert.DoesNotContain("Thinking", screen);
    }

    [Fact]
    public void TapInsideThePanelKeepsListening()
    {
        // A point at y 768, inside the panel, does not hide it.
        Assert.DoesNotContain("state Hidden", Run(App.Main, "/tap 10 768"));
    }

    [Theory]
    [InlineData(400, 300, "MinimumView", 76, 0)]
    [InlineData(600, 400, "SmallView", 123, 0)]
    [InlineData(700, 600, "FlexSizeView", 129, 129)]
    [InlineData(1000, 600, "LargeView", 268, 0)]
    [InlineData(600, 800, "PortraitView", 76, 0)]
    public void WindowSizeSetsTheLayout(int width, int height, string state, double meterWidth, double tipMargin)
    {
        // The first resize makes sure a View state line is printed even when the second size is
        // the same.
        string screen = Run(App.Main, "/resize 400 300", "/resize " + width + " " + height);
        Assert.Equal("state " + state, screen.Split('\n').Last(line => line.EndsWith("View")));
        Assert.Equal(meterWidth, Find<Grid>("VUMeterGrid").Width);
        Assert.Equal(tipMargin, Find<TextBlock>("TipTextBlock").Margin.Right);
        // One background bar per 8 px, plus one: 76 gives 9 + 1 = 10.
        Assert.Equal((int)(meterWidth / 8) + 1, Find<Canvas>("VUMeterBackgroundCanvas").Children.Count);
    }

    [Fact]
    public void ScrambleChangesWhileThinking()
    {
        string screen = Run(App.Main, "hi");
        string thinking = screen.Substring(screen.IndexOf("state Thinking"));
        thinking = thinking.Substring(0, thinking.IndexOf("state Hidden"));
        foreach (string block in new[] { "\nOpaqueScrambleTextBlock.Text", "\nScrambleTextBlock.Text", "\nGarbageTextBlock.Text" })
        {
            // Each scramble block is redrawn once or twice while thinking, and the garbage text
            // exactly twice.
            Assert.InRange(thinking.Split(block).Length - 1, 1, 2);
        }
        Assert.Equal(2, thinking.Split("\nGarbageTextBlock.Text").Length - 1);
    }
}
