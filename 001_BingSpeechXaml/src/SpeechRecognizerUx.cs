/*
 * Shows a speech recognition overlay by turning a SpeechRecognizer's capture-state, audio-level
 * and result events into visual-state changes. The handlers only work after a recognizer is
 * assigned through the SpeechRecognizer property, which also hooks window resizing and pointer
 * presses. Capture Start shows the next tip and restarts the VU meter timer, Process freezes the
 * meter and starts the text scramble, and Complete or Cancel hides the overlay. Audio levels are
 * only stored in a field, and a DispatcherTimer redraws the meter from that field every 100 ms.
 * Window width chooses the layout state and the VU meter grid width, and that width sets how many
 * meter columns are drawn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Storage;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;

namespace Bing.Speech.Xaml
{
    public partial class SpeechRecognizerUx : UserControl
    {
        private const int MinimumWindowSize = 320;
        /// <summary>
        /// In landscape, windows narrower than this use MinimumView with the VU meter grid at its
        /// MinWidth.
        /// </summary>
        private const int WinBlueMinimumWindowSize = 500;
        private const int MinFlexBounds = 647; // the bound at which single line flex begins
        private const int MaxFlexBounds = 839; // the bound at which single line flex ends
        /// <summary>
        /// Interval of the DispatcherTimer that redraws the VU meter from volumeLevel.
        /// </summary>
        private readonly int VUMeterUIRefreshRate = 100; // in milliseconds
        /// <summary>
        /// These brushes are static, so every instance shares them; getTipFragments alternates
        /// between the two.
        /// </summary>
        private static readonly SolidColorBrush normalTipBrush = new SolidColorBrush(Colors.White);
        private static readonly SolidColorBrush highlightTipBrush = new SolidColorBrush(Colors.DeepSkyBlue);

        /// <summary>
        /// Incremented before it is read, so the first tip shown is Tips[1 % Length]. With a single
        /// tip, that is index 0.
        /// </summary>
        private int tipIndex;
        /// <summary>
        /// Written by the AudioLevelChanged handler and read by the timer Tick, which keeps redraws
        /// at the timer's pace.
        /// </summary>
        private double volumeLevel;


        private VUMeter VUMeter;
        private TextScramble TextScramble;
        private DispatcherTimer dispatcherTimer;
        private MediaElement earconPlayer;
        private SpeechRecognizer speechRecognizer;

        #region Properties

        public string[] Tips { get; set; }

        public SpeechRecognizer SpeechRecognizer
        {
            get { return this.speechRecognizer; }
            // The window SizeChanged and PointerPressed handlers are attached only while a
            // recognizer is assigned. Reassigning the same instance detaches and then reattaches,
            // so no handler is doubled. Assigning null removes every handler.
            set
            {
                // Detach our event handlers from the old object
                if (this.speechRecognizer != null)
                {
                    this.speechRecognizer.AudioCaptureStateChanged -= this.SpeechRecognizer_AudioCaptureStateChanged;
                    this.speechRecognizer.AudioLevelChanged -= this.SpeechRecognizer_AudioLevelChanged;
                    this.speechRecognizer.RecognizerResultReceived -= this.SpeechRecognizer_RecognizerResultReceived;
                    Window.Current.SizeChanged -= this.Window_SizeChanged;
                    Window.Current.CoreWindow.PointerPressed -= this.CoreWindow_PointerPressed;
                }

                this.speechRecognizer = value;

                // Attach our event handlers to the provided object; will enable our customized UI to function
                if (this.speechRecognizer != null)
                {
                    this.speechRecognizer.AudioCaptureStateChanged += this.SpeechRecognizer_AudioCaptureStateChanged;
                    this.speechRecognizer.AudioLevelChanged += this.SpeechRecognizer_AudioLevelChanged;
                    this.speechRecognizer.RecognizerResultReceived += this.SpeechRecognizer_RecognizerResultReceived;
                    Window.Current.SizeChanged += this.Window_SizeChanged;
                    Window.Current.CoreWindow.PointerPressed += this.CoreWindow_PointerPressed;
                }
            }
        }
        #endregion

        /// <summary>
        /// Only stores the level; the VU meter is drawn on the next timer tick.
        /// </summary>
        private void SpeechRecognizer_AudioLevelChanged(SpeechRecognizer sender, SpeechRecognitionAudioLevelChangedEventArgs args)
        {
            this.UpdateVolumeLevel(args.AudioLevel);
        }

        /// <summary>
        /// Any other capture state is ignored.
        /// </summary>
        private void SpeechRecognizer_AudioCaptureStateChanged(SpeechRecognizer sender, SpeechRecognitionAudioCaptureStateChangedEventArgs args)
        {
            if (args.State == SpeechRecognizerAudioCaptureState.Start)
            {
                this.TransitionToListening();
            }
            else if (args.State == SpeechRecognizerAudioCaptureState.Process)
            {
                this.TransitionToThinking();
            }
            else if (args.State == SpeechRecognizerAudioCaptureState.Complete
                        || args.State == SpeechRecognizerAudioCaptureState.Cancel
                    )
            {
                this.TransitionToComplete();
            }
        }

        /// <summary>
        /// Setting Text replaces the tip inlines with the recognized text. Null text leaves the
        /// current display unchanged.
        /// </summary>
        private void SpeechRecognizer_RecognizerResultReceived(SpeechRecognizer sender, SpeechRecognitionResultReceivedEventArgs args)
        {
            if (args.Text != null)
            {
                TipTextBlock.Text = this.ClipAndPrependEllipsis(args.Text);
            }
        }

        #region Constructor, lifecycle and navigation
        /// <summary>
        /// InitializeComponent must run first because the VUMeter and TextScramble wrap named XAML
        /// elements. SetScreenSizes runs last because it needs VUMeter and creates and starts the
        /// timer through ConfigureVUMeter.
        /// </summary>
        public SpeechRecognizerUx()
        {
            this.InitializeComponent();
            this.VUMeter = new VUMeter(this.VUMeterBackgroundCanvas);
            this.TextScramble = new TextScramble(this.OpaqueScrambleTextBlock, this.ScrambleTextBlock, this.GarbageTextBlock);
            this.Tips = new[] { string.Empty }; // TipTextBlock is expecting a non-null value until it is set by the user 
            this.earconPlayer = new MediaElement();
            this.SetScreenSizes();
        }

        private void Window_SizeChanged(object sender, Windows.UI.Core.WindowSizeChangedEventArgs e)
        {
            this.SetScreenSizes();
        }

        /// <summary>
        /// Portrait ignores width and leaves the grid width unchanged. Otherwise, width 600 gives
        /// SmallView with grid width 76 + 47 = 123. Width 647 still counts as SmallView, giving 76.
        /// Width 700 gives FlexSizeView with grid width 129. Widths above 839 use MaxWidth.
        /// </summary>
        private void SetScreenSizes()
        {
            var windowWidth = Window.Current.Bounds.Width;

            // In portrait, voice UX should be full screen
            if (DisplayProperties.CurrentOrientation == DisplayOrientations.Portrait
                || DisplayProperties.CurrentOrientation == DisplayOrientations.PortraitFlipped)
            {
                VisualStateManager.GoToState(this, "PortraitView", true);
            }
            else if (windowWidth < WinBlueMinimumWindowSize)
            {
                VisualStateManager.GoToState(this, "MinimumView", true);
                this.VUMeterGrid.Width = this.VUMeterGrid.MinWidth;
            }

            // Calculate the "flex" amount and adjust margins accordingly
            else if (windowWidth >= WinBlueMinimumWindowSize && windowWidth <= MinFlexBounds)
            {
                // The grid grows as the window shrinks: width 500 gives 76 + 147 = 223.
                this.VUMeterGrid.Width = 76 + (MinFlexBounds - windowWidth);
                VisualStateManager.GoToState(this, "SmallView", true);
            }
            else if (windowWidth > MinFlexBounds && windowWidth <= MaxFlexBounds)
            {
                Thickness t = this.TipTextBlock.Margin;
                // The tip's right margin clears the grid width plus the tip padding and the grid
                // margin, so the text never runs under the meter.
                t.Right = 76 + (windowWidth - MinFlexBounds) + this.TipTextBlock.Padding.Right + this.VUMeterGrid.Margin.Right;
                this.TipTextBlock.Margin = t;
                this.VUMeterGrid.Width = 76 + (windowWidth - MinFlexBounds);
                VisualStateManager.GoToState(this, "FlexSizeView", true);
            }
            else if (windowWidth > MaxFlexBounds)
            {
                this.VUMeterGrid.Width = this.VUMeterGrid.MaxWidth;
                VisualStateManager.GoToState(this, "LargeView", true);
            }

            // Runs after every branch, so the column count follows the new grid width and the
            // timer restarts.
            ConfigureVUMeter();
        }
        #endregion

        #region UI event handlers
        private void GoButton_Click(object sender, RoutedEventArgs e)
        {
            // Ends capture early. The recognizer's following Process state then drives the
            // Thinking transition.
            this.SpeechRecognizer.StopListeningAndProcessAudio();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CancelSpeechReco();
        }

        /// <summary>
        /// Hides the overlay immediately instead of waiting for a Cancel capture state.
        /// </summary>
        private void CancelSpeechReco()
        {
            this.SpeechRecognizer.RequestCancelOperation();
            this.DismissUX();
        }
        #endregion

        #region Earcon and Visual State manamgement
        /// <summary>
        /// Loads the file from the package's install folder. Callers don't await it, so the visual
        /// transition goes ahead while the sound loads. Any exception, such as a missing file, is
        /// swallowed silently.
        /// </summary>
        private async System.Threading.Tasks.Task PlayEarConAsync(string audioName)
        {
            try
            {
                StorageFile file = await Package.Current.InstalledLocation.GetFileAsync(@"Bing.Speech\earcons\" + audioName);
                var stream = await file.OpenAsync(FileAccessMode.Read);
                this.earconPlayer.SetSource(stream, file.ContentType);
                this.earconPlayer.Play();
            }
            catch (Exception) { }
        }

        private void TransitionToThinking()
        {
            this.PlayEarConAsync("DoneListeningEarcon.wav");
            // Stops redrawing the meter so the bars hold still while results are processed.
            this.dispatcherTimer.Stop();
            this.TextScramble.StartScramble();
            VisualStateManager.GoToState(this, "Thinking", true);
        }

        private void TransitionToListening()
        {
            this.PlayEarConAsync("ListeningEarcon.wav");
            this.AssignNewTip();
            VisualStateManager.GoToState(this, "Listening", true);
            // Restarts the timer stopped by Thinking or DismissUX.
            ConfigureVUMeter();
        }

        private void TransitionToComplete()
        {
            this.DismissUX();
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Tips must hold at least one entry or the modulo divides by zero. With three tips and
        /// tipIndex 0, calls return indexes 1, 2, 0, and so on.
        /// </summary>
        private string getTip()
        {
            return Tips[++tipIndex % Tips.Length];
        }

        /// <summary>
        /// Splits input tip into "normal" and "highlighted" blocks, using '#' as the delimiter.
        /// </summary>
        /// <param name="inputTip">input tip string</param>
        /// <returns>an <see>IList</see> of <see cref="Run"/> fragments suitable for binding as a superset of inlines in <see cref="TextBlock"/>.</returns>
        private IList<Run> getTipFragments(string inputTip)
        {
            var fragments = new List<Run>();
            // "Say #weather# now" splits into "Say " (normal), "weather" (highlighted) and " now"
            // (normal). A leading '#' yields an empty normal run first.
            string[] tipParts = inputTip.Split('#');
            bool isHighlighted = false;

            foreach (string part in tipParts)
            {
                Run fragment = new Run();
                fragment.Text = part;
                fragment.Foreground = isHighlighted ? highlightTipBrush : normalTipBrush;
                fragments.Add(fragment);
                isHighlighted = !isHighlighted;
            }
            return fragments;
        }

        /// <summary>
        /// Fired by the DispatcherTimer; draws the most recently stored volume level.
        /// </summary>
        private void Tick(object sender, object e)
        {
            this.VUMeter.Tick(this.volumeLevel);
        }

        /// <summary>
        /// Hides the overlay only. It does not cancel the recognizer; callers that need that go
        /// through CancelSpeechReco.
        /// </summary>
        private void DismissUX()
        {
            if (this.dispatcherTimer != null)
            {
                this.dispatcherTimer.Stop();
            }
            this.TextScramble.StopScramble();
            VisualStateManager.GoToState(this, "Hidden", true);
        }

        /// <summary>
        /// Losing focus cancels recognition as well as hiding the overlay.
        /// </summary>
        private void VoiceUiControl_OnLostFocus(object sender, RoutedEventArgs e)
        {
            this.CancelSpeechReco();
        }
        #endregion

        #region Transcript
        /// <summary>
        /// Currently returns the text unchanged.
        /// </summary>
        private string ClipAndPrependEllipsis(string text)
        {
            return text;
        }

        /// <summary>
        /// Assigns a new tip from the pool to the tip text block.
        /// </summary>
        private void AssignNewTip()
        {
            IList<Run> inlines = this.getTipFragments(this.getTip());

            // Clears both Text and Inlines so no earlier transcript or tip remains before the new
            // runs are added.
            TipTextBlock.Text = string.Empty;
            TipTextBlock.Inlines.Clear();

            foreach (Run inline in inlines)
            {
                TipTextBlock.Inlines.Add(inline);
            }
        }
        #endregion

        #region VUMeter & associated utlities

        private void UpdateVolumeLevel(double level)
        {
            this.volumeLevel = level;
        }

        /// <summary>
        /// One column for every 8 pixels of grid width, plus one. Width 76 gives floor(9.5 + 1) =
        /// 10, and width 223 gives 28.
        /// </summary>
        private int ColumnsToDraw(double windowWidth)
        {
            return (int) Math.Floor((this.VUMeterGrid.Width / 8) + 1);
        }

        /// <summary>
        /// Configures the volume bar.
        /// </summary>
        private void ConfigureVUMeter()
        {
            var columns = ColumnsToDraw(Window.Current.Bounds.Width);
            this.VUMeter.Draw(columns);

            // The timer is created once and reused by every later call.
            if (dispatcherTimer == null)
            {
                dispatcherTimer = new DispatcherTimer();
            }

            dispatcherTimer.Stop();
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, VUMeterUIRefreshRate);
            // Removing before adding keeps exactly one Tick handler, however often this runs.
            dispatcherTimer.Tick -= this.Tick;
            dispatcherTimer.Tick += this.Tick;
            dispatcherTimer.Start();
        }
        #endregion Volume Bar

        /// <summary>
        /// Treats the overlay as the bottom VoiceUXBorder.ActualHeight pixels of the window. With a
        /// window 768 tall and a border of 200, a press at Y 500 is 268 from the bottom and
        /// cancels, while a press at Y 600 is 168 from the bottom and does not.
        /// </summary>
        private void CoreWindow_PointerPressed(CoreWindow sender, PointerEventArgs args)
        {
            double distanceFromBottom = Window.Current.Bounds.Height - args.CurrentPoint.Position.Y;
            if (distanceFromBottom > this.VoiceUXBorder.ActualHeight)
            {
                this.CancelSpeechReco();
            }
        }
    }
}
