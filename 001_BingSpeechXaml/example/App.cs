using System;
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;

namespace Bing.Speech.Xaml.Example
{
    /// <summary>
    /// Hosts the voice control in the window with two tips and a recognizer, recognizes each line
    /// that it hears and prints the recognized text.
    /// </summary>
    public sealed class App : Application
    {
        protected override async void OnLaunched(LaunchActivatedEventArgs e)
        {
            var recognizer = new SpeechRecognizer("en-US", new SpeechAuthorizationParameters());
            Window.Current.Content = new SpeechRecognizerUx
            {
                Tips = new[] { "Ask #what time is it#", "Say #good morning# to start the day" },
                SpeechRecognizer = recognizer
            };
            Window.Current.Activate();
            while (true)
            {
                try
                {
                    SpeechRecognitionResult result = await recognizer.RecognizeSpeechToTextAsync();
                    Console.WriteLine("Recognized: " + result.Text);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        public static void Main()
        {
            Application.Start(p => new App());
        }
    }
}
