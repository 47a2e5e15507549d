/*
 * Wraps a slider whose left-button presses and releases are re-raised as plain events of this
 * control, with the given dock form as the binding source.
 */
using SelroNor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    /// <summary>
    /// Interaction logic for VideoSlider.xaml
    /// </summary>
    public partial class VideoSlider : UserControl
    {
        public VideoSlider(EDockForm vw)
        {
            DataContext = vw;
            InitializeComponent();
            // Passing true runs these handlers even for events the slider's own parts have already
            // marked handled, so presses and releases still get through.
            MySlider.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(Slider_MouseLeftButtonDown), true);
            MySlider.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(Slider_MouseLeftButtonUp), true);
        }

        public event EventHandler OnSlider_LeftMouseButtonUp;
        private void Slider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The sender is this control, not the slider; subscribers can cast the args back to
            // MouseButtonEventArgs.
            OnSlider_LeftMouseButtonUp?.Invoke(this, e);
        }

        public event EventHandler OnSlider_LeftMouseButtonDown;
        private void Slider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnSlider_LeftMouseButtonDown?.Invoke(this, e);
        }
    }
}
