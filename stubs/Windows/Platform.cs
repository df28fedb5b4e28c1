// Stand-in for the Windows app platform, headless: the foundation, input, display, package and
// storage types that the programs call.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Storage;
using Windows.UI.Input;
using Windows.UI.Xaml;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public record struct Point(double X, double Y);

    public record struct Rect(double X, double Y, double Width, double Height);
}

namespace Windows.UI
{
    public record struct Color(byte A, byte R, byte G, byte B);

    public static class Colors
    {
        public static Color White => new Color(255, 255, 255, 255);

        public static Color DeepSkyBlue => new Color(255, 0, 191, 255);
    }
}

namespace Windows.UI.Core
{
    public class CoreWindow
    {
        public event TypedEventHandler<CoreWindow, PointerEventArgs> PointerPressed;

        internal void RaisePointerPressed(Point position)
        {
            this.PointerPressed?.Invoke(this, new PointerEventArgs { CurrentPoint = new PointerPoint { Position = position } });
        }
    }

    public class PointerEventArgs
    {
        public PointerPoint CurrentPoint { get; internal set; }
    }

    public class WindowSizeChangedEventArgs
    {
    }
}

namespace Windows.UI.Input
{
    public class PointerPoint
    {
        public Point Position { get; internal set; }
    }
}

namespace Windows.Graphics.Display
{
    /// <summary>
    /// The platform's enum also has None (0) and LandscapeFlipped (4), which this stub leaves out,
    /// and CurrentOrientation here gives only Landscape or Portrait.
    /// </summary>
    public enum DisplayOrientations
    {
        Landscape = 1,
        Portrait = 2,
        PortraitFlipped = 8
    }

    public static class DisplayProperties
    {
        /// <summary>Portrait where the window is taller than wide.</summary>
        public static DisplayOrientations CurrentOrientation => Window.Current.Bounds.Height > Window.Current.Bounds.Width ? DisplayOrientations.Portrait : DisplayOrientations.Landscape;
    }
}

namespace Windows.ApplicationModel
{
    public class Package
    {
        public static Package Current { get; } = new Package();

        /// <summary>The program's folder.</summary>
        public StorageFolder InstalledLocation { get; } = new StorageFolder { Path = AppContext.BaseDirectory };
    }
}

namespace Windows.ApplicationModel.Activation
{
    public class LaunchActivatedEventArgs
    {
    }
}

namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read
    }

    public class StorageFolder
    {
        public string Path { get; internal set; }

        /// <summary>Takes the platform's backslash paths; a missing file throws FileNotFoundException.</summary>
        public Task<StorageFile> GetFileAsync(string name)
        {
            string path = System.IO.Path.Combine(this.Path, name.Replace('\\', System.IO.Path.DirectorySeparatorChar));
            // A missing file throws here at the call, before any task exists, while on the
            // platform the returned operation fails, so the exception comes at the await.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The file was not found.", path);
            }
            return Task.FromResult(new StorageFile { Path = path });
        }
    }

    public class StorageFile
    {
        public string Path { get; internal set; }

        /// <summary>
        /// The type is made from the extension, so .mp3 gives audio/mp3, while the platform reports
        /// the registered MIME type, audio/mpeg.
        /// </summary>
        public string ContentType => "audio/" + System.IO.Path.GetExtension(this.Path).TrimStart('.');

        public Task<Stream> OpenAsync(FileAccessMode accessMode)
        {
            return Task.FromResult<Stream>(File.OpenRead(this.Path));
        }
    }
}

// The programs import these namespaces but call nothing in them; each holds one type so that it exists.
namespace Windows.ApplicationModel.Resources.Core
{
    internal class ResourceContext
    {
    }
}

namespace Windows.Foundation.Collections
{
    internal interface IPropertySet
    {
    }
}

namespace Windows.UI.Xaml.Data
{
    internal class Binding
    {
    }
}

namespace Windows.UI.Xaml.Input
{
    internal class PointerRoutedEventArgs
    {
    }
}

namespace Windows.UI.Xaml.Navigation
{
    internal class NavigationEventArgs
    {
    }
}

namespace Windows.UI.Xaml.Media.Animation
{
    internal class Storyboard
    {
    }
}
