// Type shells of PresentationFramework for Mono, which has no WPF (see stubs/WPF/README.md; the program compiles against the real WPF).
namespace Microsoft.Win32
{
    public abstract class CommonDialog { }
    /// <summary>
    /// FileDialog and its two subclasses have no members here, while WPF's give FileName, Filter
    /// and a ShowDialog that returns a nullable bool.
    /// </summary>
    public abstract class FileDialog : global::Microsoft.Win32.CommonDialog { }
    public class OpenFileDialog : global::Microsoft.Win32.FileDialog { }
    public class SaveFileDialog : global::Microsoft.Win32.FileDialog { }
}
namespace System.Windows
{
    public abstract class FrameworkTemplate : global::System.Windows.Threading.DispatcherObject { }
    public abstract class LogicalTreeHelper { }
    public abstract class ResourceKey : global::System.Windows.Markup.MarkupExtension { }
    public abstract class SetterBase { }
    public abstract class TemplateKey : global::System.Windows.ResourceKey { }
    public abstract class TriggerBase : global::System.Windows.DependencyObject { }
    public class Application : global::System.Windows.Threading.DispatcherObject { }
    public class DataTemplate : global::System.Windows.FrameworkTemplate { }
    /// <summary>
    /// DataTemplateKey is abstract here, whereas WPF's DataTemplateKey can be constructed with a
    /// data type.
    /// </summary>
    public abstract class DataTemplateKey : global::System.Windows.TemplateKey { }
    public class DataTrigger : global::System.Windows.TriggerBase { }
    public class EventSetter : global::System.Windows.SetterBase { }
    public class FrameworkContentElement : global::System.Windows.ContentElement { }
    public class FrameworkElement : global::System.Windows.UIElement { }
    public class FrameworkElementFactory { }
    public class FrameworkPropertyMetadata : global::System.Windows.UIPropertyMetadata { }
    public class HierarchicalDataTemplate : global::System.Windows.DataTemplate { }
    /// <summary>
    /// MessageBox has no Show here; WPF's static Show overloads take text, caption, a
    /// MessageBoxButton and a MessageBoxImage, and return a MessageBoxResult.
    /// </summary>
    public class MessageBox { }
    public class RequestBringIntoViewEventArgs : global::System.Windows.RoutedEventArgs { }
    /// <summary>
    /// ResourceDictionary implements no collection interfaces here; WPF's is a dictionary of
    /// resources with an indexer, MergedDictionaries and Source.
    /// </summary>
    public class ResourceDictionary { }
    public class RoutedPropertyChangedEventArgs<T> : global::System.Windows.RoutedEventArgs { }
    public class Setter : global::System.Windows.SetterBase { }
    public class SetterBaseCollection : global::System.Collections.ObjectModel.Collection<global::System.Windows.SetterBase> { }
    public class SizeChangedEventArgs : global::System.Windows.RoutedEventArgs { }
    public class Style : global::System.Windows.Threading.DispatcherObject { }
    public class ThemeInfoAttribute : global::System.Attribute { }
    public class TriggerCollection : global::System.Collections.ObjectModel.Collection<global::System.Windows.TriggerBase> { }
    /// <summary>
    /// Window has no members here; WPF's adds Show, ShowDialog, Close, Title and Owner, among
    /// others.
    /// </summary>
    public class Window : global::System.Windows.Controls.ContentControl { }
    public delegate void RequestBringIntoViewEventHandler(object sender, global::System.Windows.RequestBringIntoViewEventArgs e);
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, global::System.Windows.RoutedPropertyChangedEventArgs<T> e);
    public delegate void SizeChangedEventHandler(object sender, global::System.Windows.SizeChangedEventArgs e);
    /// <summary>
    /// Declared without the Flags attribute here, unlike WPF's, though each value matches WPF's bit
    /// for bit.
    /// </summary>
    public enum FrameworkPropertyMetadataOptions { None = 0, AffectsMeasure = 1, AffectsArrange = 2, AffectsParentMeasure = 4, AffectsParentArrange = 8, AffectsRender = 16, Inherits = 32, OverridesInheritanceBehavior = 64, NotDataBindable = 128, BindsTwoWayByDefault = 256, Journal = 1024, SubPropertiesDoNotAffectRender = 2048 }
    public enum HorizontalAlignment { Left = 0, Center = 1, Right = 2, Stretch = 3 }
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }
    public enum MessageBoxImage { None = 0, Hand = 16, Stop = 16, Error = 16, Question = 32, Exclamation = 48, Warning = 48, Asterisk = 64, Information = 64 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }
    public enum ResourceDictionaryLocation { None = 0, SourceAssembly = 1, ExternalAssembly = 2 }
    public enum VerticalAlignment { Top = 0, Center = 1, Bottom = 2, Stretch = 3 }
    public enum WindowStartupLocation { Manual = 0, CenterScreen = 1, CenterOwner = 2 }
    public struct GridLength { }
    /// <summary>
    /// Thickness has no members here; WPF's has Left, Top, Right and Bottom and constructors taking
    /// one uniform length or four lengths.
    /// </summary>
    public struct Thickness { }
}
namespace System.Windows.Controls
{
    public abstract class DataGridBoundColumn : global::System.Windows.Controls.DataGridColumn { }
    public abstract class DataGridColumn : global::System.Windows.DependencyObject { }
    public abstract class DefinitionBase : global::System.Windows.FrameworkContentElement { }
    public abstract class Panel : global::System.Windows.FrameworkElement { }
    public abstract class ViewBase : global::System.Windows.DependencyObject { }
    public class Border : global::System.Windows.Controls.Decorator { }
    public class Button : global::System.Windows.Controls.Primitives.ButtonBase { }
    public class Canvas : global::System.Windows.Controls.Panel { }
    public class CheckBox : global::System.Windows.Controls.Primitives.ToggleButton { }
    public class ColumnDefinition : global::System.Windows.Controls.DefinitionBase { }
    public class ColumnDefinitionCollection { }
    public class ComboBox : global::System.Windows.Controls.Primitives.Selector { }
    public class ContentControl : global::System.Windows.Controls.Control { }
    public class ContextMenu : global::System.Windows.Controls.Primitives.MenuBase { }
    public class Control : global::System.Windows.FrameworkElement { }
    public class DataGrid : global::System.Windows.Controls.Primitives.MultiSelector { }
    public class DataGridTemplateColumn : global::System.Windows.Controls.DataGridColumn { }
    public class DataGridTextColumn : global::System.Windows.Controls.DataGridBoundColumn { }
    public class DataTemplateSelector { }
    public class Decorator : global::System.Windows.FrameworkElement { }
    public class DockPanel : global::System.Windows.Controls.Panel { }
    public class Grid : global::System.Windows.Controls.Panel { }
    public class GridView : global::System.Windows.Controls.ViewBase { }
    public class GridViewColumn : global::System.Windows.DependencyObject { }
    public class GridViewColumnCollection : global::System.Collections.ObjectModel.ObservableCollection<global::System.Windows.Controls.GridViewColumn> { }
    public class HeaderedItemsControl : global::System.Windows.Controls.ItemsControl { }
    public class Image : global::System.Windows.FrameworkElement { }
    public class ItemCollection : global::System.Windows.Data.CollectionView { }
    public class ItemContainerGenerator { }
    public class ItemsControl : global::System.Windows.Controls.Control { }
    public class Label : global::System.Windows.Controls.ContentControl { }
    public class ListBox : global::System.Windows.Controls.Primitives.Selector { }
    public class ListBoxItem : global::System.Windows.Controls.ContentControl { }
    public class ListView : global::System.Windows.Controls.ListBox { }
    public class ListViewItem : global::System.Windows.Controls.ListBoxItem { }
    public class MenuItem : global::System.Windows.Controls.HeaderedItemsControl { }
    public class ProgressBar : global::System.Windows.Controls.Primitives.RangeBase { }
    public class RowDefinition : global::System.Windows.Controls.DefinitionBase { }
    public class RowDefinitionCollection { }
    public class SelectionChangedEventArgs : global::System.Windows.RoutedEventArgs { }
    public class Slider : global::System.Windows.Controls.Primitives.RangeBase { }
    public class StackPanel : global::System.Windows.Controls.Panel { }
    public class TabControl : global::System.Windows.Controls.Primitives.Selector { }
    public class TextBlock : global::System.Windows.FrameworkElement { }
    public class TextBox : global::System.Windows.Controls.Primitives.TextBoxBase { }
    public class TextChangedEventArgs : global::System.Windows.RoutedEventArgs { }
    public class TreeView : global::System.Windows.Controls.ItemsControl { }
    public class TreeViewItem : global::System.Windows.Controls.HeaderedItemsControl { }
    public class UIElementCollection { }
    public class UserControl : global::System.Windows.Controls.ContentControl { }
    public class Viewbox : global::System.Windows.Controls.Decorator { }
    public delegate void SelectionChangedEventHandler(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e);
    public delegate void TextChangedEventHandler(object sender, global::System.Windows.Controls.TextChangedEventArgs e);
    public enum Dock { Left = 0, Top = 1, Right = 2, Bottom = 3 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum SelectionMode { Single = 0, Multiple = 1, Extended = 2 }
    public struct DataGridLength { }
}
namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : global::System.Windows.Controls.ContentControl { }
    public abstract class MenuBase : global::System.Windows.Controls.ItemsControl { }
    public abstract class MultiSelector : global::System.Windows.Controls.Primitives.Selector { }
    public abstract class RangeBase : global::System.Windows.Controls.Control { }
    public abstract class Selector : global::System.Windows.Controls.ItemsControl { }
    public abstract class TextBoxBase : global::System.Windows.Controls.Control { }
    public class Popup : global::System.Windows.FrameworkElement { }
    public class ToggleButton : global::System.Windows.Controls.Primitives.ButtonBase { }
}
namespace System.Windows.Data
{
    public abstract class BindingBase : global::System.Windows.Markup.MarkupExtension { }
    public abstract class BindingExpressionBase : global::System.Windows.Expression { }
    /// <summary>
    /// Binding is abstract here, whereas WPF's Binding is a concrete class built with new
    /// Binding(path).
    /// </summary>
    public abstract class Binding : global::System.Windows.Data.BindingBase { }
    public class CollectionView : global::System.Windows.Threading.DispatcherObject { }
    public class CollectionViewSource : global::System.Windows.DependencyObject { }
    public class ValueConversionAttribute : global::System.Attribute { }
    public enum BindingMode { TwoWay = 0, OneWay = 1, OneTime = 2, OneWayToSource = 3, Default = 4 }
    public enum UpdateSourceTrigger { Default = 0, PropertyChanged = 1, LostFocus = 2, Explicit = 3 }
    public interface IValueConverter
    {
        object Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture);
        object ConvertBack(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture);
    }
}
namespace System.Windows.Documents
{
    public abstract class Inline : global::System.Windows.Documents.TextElement { }
    public abstract class TextElement : global::System.Windows.FrameworkContentElement { }
    public class Hyperlink : global::System.Windows.Documents.Span { }
    public class Span : global::System.Windows.Documents.Inline { }
}
namespace System.Windows.Interop
{
    public class WindowInteropHelper { }
}
namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
namespace System.Windows.Navigation
{
    public class RequestNavigateEventArgs : global::System.Windows.RoutedEventArgs { }
    public delegate void RequestNavigateEventHandler(object sender, global::System.Windows.Navigation.RequestNavigateEventArgs e);
}
namespace System.Windows.Shapes
{
    public abstract class Shape : global::System.Windows.FrameworkElement { }
    public class Ellipse : global::System.Windows.Shapes.Shape { }
    public class Path : global::System.Windows.Shapes.Shape { }
    public class Rectangle : global::System.Windows.Shapes.Shape { }
}
namespace System.Windows.Shell
{
    public abstract class JumpItem { }
    public class JumpList { }
    public class JumpTask : global::System.Windows.Shell.JumpItem { }
}
