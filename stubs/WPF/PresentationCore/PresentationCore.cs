// Type shells of PresentationCore for Mono, which has no WPF (see stubs/WPF/README.md; the program compiles against the real WPF).
namespace System.Windows
{
    public abstract class DragDrop { }
    public class ContentElement : global::System.Windows.DependencyObject { }
    public class DragEventArgs : global::System.Windows.RoutedEventArgs { }
    public class RoutedEvent { }
    public class RoutedEventArgs : global::System.EventArgs { }
    public class UIElement : global::System.Windows.Media.Visual { }
    public class UIPropertyMetadata : global::System.Windows.PropertyMetadata { }
    public delegate void DragEventHandler(object sender, global::System.Windows.DragEventArgs e);
    public delegate void RoutedEventHandler(object sender, global::System.Windows.RoutedEventArgs e);
    /// <summary>
    /// Declared on long and without [Flags], unlike WPF's int-based flags enum with the same
    /// values. A combined value such as Copy | Move prints as 3 here, not as "Copy, Move".
    /// </summary>
    public enum DragDropEffects : long { None = 0, Copy = 1, Move = 2, Link = 4, Scroll = -2147483648, All = -2147483645 }
    public enum FlowDirection { LeftToRight = 0, RightToLeft = 1 }
    public enum SizeToContent { Manual = 0, Width = 1, Height = 2, WidthAndHeight = 3 }
    public enum Visibility { Visible = 0, Hidden = 1, Collapsed = 2 }
    public interface IDataObject { }
    public interface IInputElement { }
}
namespace System.Windows.Input
{
    public abstract class InputDevice : global::System.Windows.Threading.DispatcherObject { }
    public abstract class Keyboard { }
    public abstract class KeyboardDevice : global::System.Windows.Input.InputDevice { }
    public class CommandManager { }
    public class InputEventArgs : global::System.Windows.RoutedEventArgs { }
    public class KeyEventArgs : global::System.Windows.Input.KeyboardEventArgs { }
    public class KeyboardEventArgs : global::System.Windows.Input.InputEventArgs { }
    public class MouseButtonEventArgs : global::System.Windows.Input.MouseEventArgs { }
    public class MouseEventArgs : global::System.Windows.Input.InputEventArgs { }
    public class MouseWheelEventArgs : global::System.Windows.Input.MouseEventArgs { }
    public class TextCompositionEventArgs : global::System.Windows.Input.InputEventArgs { }
    public delegate void MouseButtonEventHandler(object sender, global::System.Windows.Input.MouseButtonEventArgs e);
    public delegate void MouseEventHandler(object sender, global::System.Windows.Input.MouseEventArgs e);
    public delegate void MouseWheelEventHandler(object sender, global::System.Windows.Input.MouseWheelEventArgs e);
    public delegate void TextCompositionEventHandler(object sender, global::System.Windows.Input.TextCompositionEventArgs e);
    public enum MouseButton { Left = 0, Middle = 1, Right = 2, XButton1 = 3, XButton2 = 4 }
    public enum MouseButtonState { Released = 0, Pressed = 1 }
}
namespace System.Windows.Interop
{
    public abstract class Imaging { }
}
namespace System.Windows.Media
{
    public abstract class Brush : global::System.Windows.Media.Animation.Animatable { }
    public abstract class DrawingContext : global::System.Windows.Threading.DispatcherObject { }
    public abstract class GeneralTransform : global::System.Windows.Media.Animation.Animatable { }
    public abstract class Geometry : global::System.Windows.Media.Animation.Animatable { }
    public abstract class ImageSource : global::System.Windows.Media.Animation.Animatable { }
    public abstract class PixelFormats { }
    public abstract class Transform : global::System.Windows.Media.GeneralTransform { }
    public abstract class Visual : global::System.Windows.DependencyObject { }
    public abstract class VisualTreeHelper { }
    public class Brushes { }
    public class Colors { }
    public class FormattedText { }
    public class Pen : global::System.Windows.Media.Animation.Animatable { protected override global::System.Windows.Freezable CreateInstanceCore() => (global::System.Windows.Freezable)global::System.Activator.CreateInstance(GetType()); }
    public class RectangleGeometry : global::System.Windows.Media.Geometry { protected override global::System.Windows.Freezable CreateInstanceCore() => (global::System.Windows.Freezable)global::System.Activator.CreateInstance(GetType()); }
    public class RotateTransform : global::System.Windows.Media.Transform { protected override global::System.Windows.Freezable CreateInstanceCore() => (global::System.Windows.Freezable)global::System.Activator.CreateInstance(GetType()); }
    public class SolidColorBrush : global::System.Windows.Media.Brush { protected override global::System.Windows.Freezable CreateInstanceCore() => (global::System.Windows.Freezable)global::System.Activator.CreateInstance(GetType()); }
    public class Typeface { }
    public struct Color { }
    public struct PixelFormat { }
}
namespace System.Windows.Media.Animation
{
    public abstract class Animatable : global::System.Windows.Freezable { }
}
namespace System.Windows.Media.Imaging
{
    // The decoder works (GeoImageLibrary measures JPG photos with it): System.Drawing decodes the stream, one frame of its size.
    public abstract class BitmapDecoder : global::System.Windows.Threading.DispatcherObject
    {
        /// <summary>
        /// createOptions and cacheOption are ignored, and only the size is kept, with no pixels.
        /// WPF's decoder honours the options and gives one frame per image frame, so a multi-page
        /// TIFF or animated GIF has several frames there but one here. A stream that is not an
        /// image fails with System.Drawing's ArgumentException rather than WPF's decoder
        /// exceptions.
        /// </summary>
        public static global::System.Windows.Media.Imaging.BitmapDecoder Create(global::System.IO.Stream bitmapStream, global::System.Windows.Media.Imaging.BitmapCreateOptions createOptions, global::System.Windows.Media.Imaging.BitmapCacheOption cacheOption)
        {
            using (var image = global::System.Drawing.Image.FromStream(bitmapStream, false, false))
                return new Decoded { frames = new global::System.Collections.ObjectModel.ReadOnlyCollection<global::System.Windows.Media.Imaging.BitmapFrame>(new global::System.Windows.Media.Imaging.BitmapFrame[] { new Decoded.Frame { width = image.Width, height = image.Height } }) };
        }
        global::System.Collections.ObjectModel.ReadOnlyCollection<global::System.Windows.Media.Imaging.BitmapFrame> frames;
        public virtual global::System.Collections.ObjectModel.ReadOnlyCollection<global::System.Windows.Media.Imaging.BitmapFrame> Frames => frames;
        sealed class Decoded : global::System.Windows.Media.Imaging.BitmapDecoder
        {
            internal sealed class Frame : global::System.Windows.Media.Imaging.BitmapFrame { protected override global::System.Windows.Freezable CreateInstanceCore() => new Frame(); }
        }
    }
    public abstract class BitmapFrame : global::System.Windows.Media.Imaging.BitmapSource { }
    public abstract class BitmapSource : global::System.Windows.Media.ImageSource
    {
        internal int width, height;
        /// <summary>
        /// PixelWidth and PixelHeight are 0 for every BitmapSource except the decoded frames, since
        /// only Create sets width and height. WPF reports the real pixel size.
        /// </summary>
        public virtual int PixelWidth => width;
        public virtual int PixelHeight => height;
    }
    public class BitmapImage : global::System.Windows.Media.Imaging.BitmapSource { protected override global::System.Windows.Freezable CreateInstanceCore() => (global::System.Windows.Freezable)global::System.Activator.CreateInstance(GetType()); }
    public class BitmapPalette : global::System.Windows.Threading.DispatcherObject { }
    public class BitmapSizeOptions { }
    public class FormatConvertedBitmap : global::System.Windows.Media.Imaging.BitmapSource { protected override global::System.Windows.Freezable CreateInstanceCore() => (global::System.Windows.Freezable)global::System.Activator.CreateInstance(GetType()); }
    public enum BitmapCacheOption { Default = 0, OnDemand = 0, OnLoad = 1, None = 2 }
    public enum BitmapCreateOptions { None = 0, PreservePixelFormat = 1, DelayCreation = 2, IgnoreColorProfile = 4, IgnoreImageCache = 8 }
}
namespace System.Windows.Media.Media3D
{
    public struct Point3D { }
}
