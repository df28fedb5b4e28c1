/*
 * Runs a spoken question-and-answer loop on one page. On load, InitListener builds the speech
 * recognizer and wires its events and the `speech` media element's events, then ListenLoop starts
 * the first round. Each round awaits one recognition, shows the text, a confidence phrase and
 * alternates, and awaits a reply from Jeannie.Handle. Say then plays that reply from a
 * text-to-speech URL. When playback ends, speechEnded starts ListenLoop again unless the shared
 * `cancelled` flag is set, so rounds repeat. Recognizer capture-state events pick which status
 * panel is visible through SetPanel.
 */
using Bing.Speech;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.ApplicationModel.Resources.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace Jeannie
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// InitListener assigns this, and MainPage_Loaded calls InitListener before ListenLoop, so
        /// the recognizer exists before the first await on it.
        /// </summary>
        SpeechRecognizer SR;
        /// <summary>
        /// Set true by the Cancel button and by the general exception handler, and reset to false
        /// at the start of each ListenLoop. speechEnded reads it to decide whether to restart, and
        /// the Complete capture state reads it to decide whether to show CompletePanel.
        /// </summary>
        private bool cancelled = false;

        public MainPage()
        {
            this.InitializeComponent();
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            InitListener();
            ListenLoop();
        }

        private void InitListener()
        {

            // setup authorization,
            // recognizer object,
            var auth = new SpeechAuthorizationParameters()
            {
                ClientId = "YOUR_CLIENT_ID",
                ClientSecret = "YOUR_CLIENT_SECRET"
            };
            // Recognition uses the "en-US" language with the authorization above.
            SR = new SpeechRecognizer("en-US", auth);

            // add event handlers
            SR.AudioCaptureStateChanged += SR_AudioCaptureStateChanged;
            SR.AudioLevelChanged += SR_AudioLevelChanged;
            SR.RecognizerResultReceived += SR_RecognizerResultReceived;
            
            // add speech handlers
            speech.CurrentStateChanged += speech_CurrentStateChanged;
            // MediaEnded is what closes the loop: finishing a spoken reply triggers the next
            // listening round.
            speech.MediaEnded += speechEnded;
            speech.MediaFailed += speech_MediaFailed;
        }

        private void SR_RecognizerResultReceived(SpeechRecognizer sender, SpeechRecognitionResultReceivedEventArgs args)
        {
        }

        private void SR_AudioLevelChanged(SpeechRecognizer sender, SpeechRecognitionAudioLevelChangedEventArgs args)
        {
            double level = args.AudioLevel;
            if (level > 0)
            {
                // Positive levels scale linearly, so level 25 gives opacity 0.5. Zero and negative
                // levels take the other branch: level 0 gives |(0-50)/100| = 0.5, and level -30
                // gives |(-80)/100| = 0.8.
                VolumeMeter.Opacity = level / 50;
            }
            else
            {
                VolumeMeter.Opacity = Math.Abs(((level - 50) / 100));
            }
        }
        
        private void SR_AudioCaptureStateChanged(SpeechRecognizer sender, SpeechRecognitionAudioCaptureStateChangedEventArgs args)
        {
            switch (args.State)
            {
                case SpeechRecognizerAudioCaptureState.Initializing:
                    SetPanel(InitPanel);
                    break;
                case SpeechRecognizerAudioCaptureState.Listening:
                    SetPanel(ListenPanel);
                    break;
                case SpeechRecognizerAudioCaptureState.Thinking:
                    SetPanel(ThinkPanel);
                    break;
                case SpeechRecognizerAudioCaptureState.Complete:
                    // Skipped after a cancel so that the StartPanel chosen by CancelButton_Click
                    // is not replaced when capture finishes.
                    if (!cancelled)
                    {
                        SetPanel(CompletePanel);
                    }
                    break;
            }
        }

        /// <summary>
        /// Collapses all five panels and then shows the requested one. It also makes the Cancel
        /// button visible, which is why CancelButton_Click hides that button again after calling
        /// this.
        /// </summary>
        private void SetPanel(StackPanel panel)
        {
            InitPanel.Visibility = Visibility.Collapsed;
            ListenPanel.Visibility = Visibility.Collapsed;
            ThinkPanel.Visibility = Visibility.Collapsed;
            CompletePanel.Visibility = Visibility.Collapsed;
            StartPanel.Visibility = Visibility.Collapsed;
            panel.Visibility = Visibility.Visible;

            CancelButton.Visibility = Visibility.Visible;
        }

        private async void SpeakButton_Click(object sender, RoutedEventArgs e)
        {
            // ListenLoop is not awaited here. Its own catch blocks handle its failures.
            ListenLoop();
        }

        private async Task ListenLoop()
        {
            try
            {
                SetPanel(ListenPanel);
                // Clearing the flag lets a round started after a cancel restart itself again when
                // playback ends.
                cancelled = false;
                AlternatesListBox.ItemsSource = null;

                // A cancel request ends this await with OperationCanceledException, which the
                // empty catch below absorbs, leaving the UI as CancelButton_Click set it.
                SpeechRecognitionResult result = await SR.RecognizeSpeechToTextAsync();

                if (result != null && result.Text != null)
                {
                    FinalResult.Text = result.Text;
                    ConfidenceText.Text = getConfidence(result.TextConfidence);
                    ShowAlternatives(result);

                    // The recognized text is shown first and then replaced by the reply, which is
                    // also the text that gets spoken.
                    var respond = await Jeannie.Handle(result.Text);
                    FinalResult.Text = respond;

                    Say(respond);
                }
                else
                {
                    // An empty result is still spoken, so playback ends and speechEnded keeps the
                    // loop going.
                    Say("pardon?");
                }
            }
            catch (OperationCanceledException)
            {
                // request to cancel task,
            }
            catch (InvalidOperationException ex)
            {
                // speech recognition service call failed,
                // check Bing Speech API key,
                FinalResult.Text =
                    String.Format("{0}: {1}", ex.GetType(), ex.Message);
                // No text is spoken on this path, so no MediaEnded follows and looping stops until
                // the Speak button is pressed.
                SetPanel(CompletePanel);
            }
            catch (Exception ex)
            {
                // handle other exception types,
                FinalResult.Text =
                    String.Format("{0}: {1}", ex.GetType(), ex.Message);

                // restore idle state
                SetPanel(CompletePanel);
                // Marks the session as cancelled, so a later Complete capture state leaves the
                // panels as they are.
                cancelled = true;
            }
        }

        private void Say(string text)
        {
            string url = "http://tts-service.example/mashape/text-to-speech/speak?text=";
            text = encodeUrl(text);

            speech.Source = new Uri(url + text);
            speech.Play();
        }

        private string encodeUrl(string text)
        {
            // Removes question and exclamation marks and then percent-escapes the text, so "how
            // are you?" becomes "how%20are%20you".
            text = text.Replace("?", "");
            text = text.Replace("!", "");
            text = Uri.EscapeDataString(text);
            return text;
        }

        private void speech_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }

        private void speech_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
        }

        private void speechEnded(object sender, RoutedEventArgs e)
        {
            // restart the continous listener
            if (!cancelled)
            {
                // ListenLoop is not awaited here either. Each finished reply starts a fresh
                // recognition round.
                ListenLoop();
            }
            else
            {
                FinalResult.Text = "cancelled";
            }
        }

        private void ShowAlternatives(SpeechRecognitionResult result)
        {
            var alternatesList = result.GetAlternates(5);
            // The list is rebound only when there is more than one alternate. Otherwise it keeps
            // the null set at the start of ListenLoop.
            if (alternatesList.Count > 1)
            {
                string[] newitems = new string[alternatesList.Count];
                for (int i = 1; i < alternatesList.Count; i++) //loop starts at 1 to skip default result
                {
                    newitems[i] = alternatesList[i].Text;
                }
                // bind string array to ItemsSource
                AlternatesListBox.ItemsSource = newitems;
            }
        }

        private string getConfidence(SpeechRecognitionConfidence confidence)
        {
            // Rejected and any unlisted confidence value fall through to the apology text.
            switch (confidence)
            {
                case SpeechRecognitionConfidence.High:
                    return "I am at least 85% sure you said:";
                case SpeechRecognitionConfidence.Medium:
                    return "I am at least 70% sure you said:";
                case SpeechRecognitionConfidence.Low:
                    return "I think you might have said:";
                case SpeechRecognitionConfidence.Rejected:
                default:
                    return "I'm sorry, I couldn't understand you. Please click the Cancel button and try again.";
            }
        }

        /// <summary>
        /// The flag is set before RequestCancelOperation, so the Complete state event and any later
        /// speechEnded see it and neither changes the panels nor restarts listening.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // reset UI
            cancelled = true;

            // cancel recording and recognition operation,
            SR.RequestCancelOperation();

            // restore UI to idle state
            SetPanel(StartPanel);
            // This comes after SetPanel because SetPanel always makes the Cancel button visible.
            CancelButton.Visibility = Visibility.Collapsed;
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            SR.StopListeningAndProcessAudio();
        }

        private void AlternatesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AlternatesListBox.SelectedItem != null)
            {
                // Picking an alternate replaces the shown text and clears the confidence line.
                FinalResult.Text = AlternatesListBox.SelectedItem.ToString();
                ConfidenceText.Text = "";
            }
        }
    }
}
