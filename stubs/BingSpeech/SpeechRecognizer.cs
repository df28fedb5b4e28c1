// Stand-in for the speech SDK of namespace Bing.Speech, with its device and its cloud service: the
// recognizer hears the user's lines from the headless platform's microphone. A line may give
// alternates split by '|', best first; a blank line is silence.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Headless;
using Windows.Foundation;

namespace Bing.Speech
{
    public class SpeechAuthorizationParameters
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }
    }

    /// <summary>The control names Listening and Thinking Start and Process: one state under two names.</summary>
    public enum SpeechRecognizerAudioCaptureState
    {
        Initializing,
        Listening,
        Start = Listening,
        Thinking,
        Process = Thinking,
        Complete,
        Cancel
    }

    public enum SpeechRecognitionConfidence
    {
        High,
        Medium,
        Low,
        Rejected
    }

    public class SpeechRecognitionAudioCaptureStateChangedEventArgs
    {
        public SpeechRecognizerAudioCaptureState State { get; internal set; }
    }

    public class SpeechRecognitionAudioLevelChangedEventArgs
    {
        public double AudioLevel { get; internal set; }
    }

    public class SpeechRecognitionResultReceivedEventArgs
    {
        public string Text { get; internal set; }
    }

    public class SpeechRecognitionResult
    {
        internal List<SpeechRecognitionResult> Alternates = new List<SpeechRecognitionResult>();

        public string Text { get; internal set; }

        public SpeechRecognitionConfidence TextConfidence { get; internal set; }

        /// <summary>The alternates, best first, this result among them.</summary>
        public IReadOnlyList<SpeechRecognitionResult> GetAlternates(int maxAlternates)
        {
            return this.Alternates.Take(maxAlternates).ToList();
        }
    }

    public class SpeechRecognizer
    {
        private bool cancelled;

        /// <summary>
        /// The language and credentials are ignored here, while the SDK's recognizer sends the
        /// credentials to its cloud service and recognizes in the language given.
        /// </summary>
        public SpeechRecognizer(string language, SpeechAuthorizationParameters authParams)
        {
        }

        public event TypedEventHandler<SpeechRecognizer, SpeechRecognitionAudioCaptureStateChangedEventArgs> AudioCaptureStateChanged;

        public event TypedEventHandler<SpeechRecognizer, SpeechRecognitionAudioLevelChangedEventArgs> AudioLevelChanged;

        public event TypedEventHandler<SpeechRecognizer, SpeechRecognitionResultReceivedEventArgs> RecognizerResultReceived;

        public async Task<SpeechRecognitionResult> RecognizeSpeechToTextAsync()
        {
            this.cancelled = false;
            this.Raise(SpeechRecognizerAudioCaptureState.Initializing);
            this.Raise(SpeechRecognizerAudioCaptureState.Listening);
            string[] alternates = (await UiThread.Current.Listen()).Split('|');
            var heard = new List<string>();
            foreach (string word in alternates[0].Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                heard.Add(word);
                // Short words are quiet and long ones loud: "is" gives -10, "hello" 50.
                this.AudioLevelChanged?.Invoke(this, new SpeechRecognitionAudioLevelChangedEventArgs { AudioLevel = (20 * word.Length) - 50 });
                this.RecognizerResultReceived?.Invoke(this, new SpeechRecognitionResultReceivedEventArgs { Text = string.Join(" ", heard) });
                await this.Process(100);
            }
            this.Raise(SpeechRecognizerAudioCaptureState.Thinking);
            await this.Process(300);
            this.Raise(SpeechRecognizerAudioCaptureState.Complete);
            if (heard.Count == 0)
            {
                return new SpeechRecognitionResult { TextConfidence = SpeechRecognitionConfidence.Rejected };
            }
            SpeechRecognitionConfidence confidence = alternates.Length == 1 ? SpeechRecognitionConfidence.High
                : alternates.Length == 2 ? SpeechRecognitionConfidence.Medium : SpeechRecognitionConfidence.Low;
            var results = alternates.Select(text => new SpeechRecognitionResult { Text = text.Trim(), TextConfidence = confidence }).ToList();
            results[0].Alternates = results;
            return results[0];
        }

        /// <summary>Ends the listening at once with what was heard so far.</summary>
        public void StopListeningAndProcessAudio()
        {
            UiThread.Current.Hear(string.Empty);
        }

        public void RequestCancelOperation()
        {
            this.cancelled = true;
            this.Raise(SpeechRecognizerAudioCaptureState.Cancel);
            this.Raise(SpeechRecognizerAudioCaptureState.Complete);
            UiThread.Current.Hear(null);
        }

        private async Task Process(int milliseconds)
        {
            await UiThread.Current.Delay(milliseconds);
            if (this.cancelled)
            {
                throw new OperationCanceledException();
            }
        }

        private void Raise(SpeechRecognizerAudioCaptureState state)
        {
            this.AudioCaptureStateChanged?.Invoke(this, new SpeechRecognitionAudioCaptureStateChangedEventArgs { State = state });
        }
    }
}
