using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;

namespace Jeannie
{
    /// <summary>
    /// Shows the main page in the window when the program is launched.
    /// </summary>
    sealed partial class App : Application
    {
        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            Window.Current.Content = new MainPage();
            Window.Current.Activate();
        }

        static void Main(string[] args)
        {
            Application.Start(p => new App());
        }
    }
}
