/*
 * Code-behind for a view bound to its owner node's view model, adding Ctrl+mouse-wheel scaling and
 * an attached margin helper. Wheel input goes through ZoomIn or ZoomOut, which step ScaleValue by
 * 0.1. The property's coerce callback keeps the value a number and at least 0.1, and the change
 * hook is a virtual no-op for subclasses. The nested MarginSetter pushes one margin onto every
 * child of a panel once it loads.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NaviModel.WPF {
  /// <summary>
  /// DataViewWithActionsControl.xaml 的交互逻辑
  /// </summary>
  public partial class DataViewWithActionsControl {
    
    private DataViewWithActionsViewNode owner;
    public DataViewWithActionsControl(DataViewWithActionsViewNode m) {
      this.InitializeComponent();
      owner = m;
      this.DataContext = owner.ViewModel;
      // PreviewMouseWheel tunnels, so this handler runs before descendants get the wheel event; it
      // never sets Handled, so they still receive it.
      this.PreviewMouseWheel += Window_PreviewMouseWheel;
    }
    private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      // If ctrl is pressed then zoom
      if(Keyboard.Modifiers != ModifierKeys.Control)
        return;
      
      // A wheel step away from the user (positive delta) calls ZoomIn, which lowers ScaleValue; a
      // zero delta changes nothing.
      if (e.Delta > 0)
        this.ZoomIn();
      else if (e.Delta < 0)
        this.ZoomOut();
    }
    
    private void ZoomOut()
    {
      this.ScaleValue = (double)DataViewWithActionsControl.OnCoerceScaleValue(this, this.ScaleValue + 0.1);
    }
    
    private void ZoomIn()
    {
      // Example: from 0.15, 0.15 - 0.1 = 0.05 is raised to 0.1 by coercion, so repeated steps stop
      // at 0.1; SetValue then coerces once more through the metadata callback.
      this.ScaleValue = (double)DataViewWithActionsControl.OnCoerceScaleValue(this, this.ScaleValue - 0.1);
    }
    
    public double ScaleValue
    {
      get
      {
        return (double)GetValue(ScaleValueProperty);
      }
      set
      {
        SetValue(ScaleValueProperty, value);
      }
    }
    
    public static readonly DependencyProperty ScaleValueProperty = DependencyProperty.Register("ScaleValue", typeof(double), typeof(DataViewWithActionsControl), new UIPropertyMetadata(1.0, OnScaleValueChanged, OnCoerceScaleValue));
    
    private static object OnCoerceScaleValue(DependencyObject o, object value)
    {
      DataViewWithActionsControl mainWindow = o as DataViewWithActionsControl;
      if (mainWindow != null)
        return mainWindow.OnCoerceScaleValue((double)value);
      else return value;
    }
    
    private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      DataViewWithActionsControl mainWindow = o as DataViewWithActionsControl;
      if (mainWindow != null)
        mainWindow.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
    }
    
    protected virtual double OnCoerceScaleValue(double value)
    {
      // NaN falls back to the default scale of 1.0; any other value below 0.1, including negative
      // infinity, is raised to 0.1, and there is no upper bound.
      if (double.IsNaN(value))
        return 1.0f;
      
      value = Math.Max(0.1, value);
      return value;
    }
    
    protected virtual void OnScaleValueChanged(double oldValue, double newValue)
    {
    }

    public class MarginSetter
    {
      public static Thickness GetMargin(DependencyObject obj)
      {
        return (Thickness)obj.GetValue(MarginProperty);
      }

      public static void SetMargin(DependencyObject obj, Thickness value)
      {
        obj.SetValue(MarginProperty, value);
      }

      // Using a DependencyProperty as the backing store for Margin.  This enables animation, styling, binding, etc...
      public static readonly DependencyProperty MarginProperty =
        DependencyProperty.RegisterAttached("Margin", typeof(Thickness), typeof(MarginSetter), new UIPropertyMetadata(new Thickness(), MarginChangedCallback));

      public static void MarginChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
      {
        var panel = sender as Panel;
        if(panel == null)
          return;
        // The margin is applied only when the panel's Loaded event fires, so children added
        // afterwards keep their own margin; objects that are not panels ignore the property.
        panel.Loaded += panel_Loaded;
      }

      private static void panel_Loaded(object sender, RoutedEventArgs e)
      {
        var panel = sender as Panel;
        foreach(var child in panel.Children)
        {
          var fe = child as FrameworkElement;
          if(fe != null)
            fe.Margin = GetMargin(panel);
        }
      }
    }

  }
}
