/*
 * Defines a user control that keeps its settings in dependency properties: a numeric Value with
 * MinValue, MaxValue and an Incriment step, a State from the States enum, and Content, Command and
 * CommandParameter. Value and State bind two-way by default, so a binding on either also writes
 * the control's changes back to its source. Clicks reaching onButtonClick are raised again as the
 * control's own Click event.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrisaVex.WpfControlLibrary.UserControls
{
    /// <summary>
    /// Interaction logic for SliderButton.xaml
    /// </summary>
    public partial class SliderButton : UserControl
    {
        /// <summary>
        /// Named steps a SliderButton can be in; State starts at Initial.
        /// </summary>
        public enum States
        {
            Initial,
            Info,
            SetValue,
            Final
        }
        public double Value
        {
            get { return (double)this.GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The step size defaults to 10.0. The default must be a double literal, because
        /// registration checks the default against the registered double type and rejects a boxed
        /// int.
        /// </summary>
        public static readonly DependencyProperty IncrimentProperty =
            DependencyProperty.Register("Incriment", typeof(double), typeof(SliderButton), new PropertyMetadata(10.0) );

        public double MinValue
        {
            get { return (double)this.GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// The range defaults to -1000 through 1000. Each default is cast to double for the same
        /// type-match reason.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(SliderButton), new PropertyMetadata((double)1000));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(SliderButton), new PropertyMetadata((double)-1000));

        /// <summary>
        /// Value starts at 0. BindsTwoWayByDefault lets a plain binding on Value update its source
        /// without setting Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(SliderButton), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault) );

        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(States), typeof(SliderButton), new FrameworkPropertyMetadata(States.Initial, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault) );

        public double MaxValue
        {
            get { return (double)this.GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        public double Incriment
        {
            get { return (double)this.GetValue(IncrimentProperty); }
            set { SetValue(IncrimentProperty, value); }
            
        }
        public SliderButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This property has the same name as the inherited ContentControl.Content, so code typed
        /// as SliderButton reaches this separate property, not the one InitializeComponent fills.
        /// </summary>
        public object Content
        {
            get { return (object)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(SliderButton),
                new UIPropertyMetadata(null));


        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(System.Windows.Input.ICommand), typeof(SliderButton));

        public object CommandParameter
        {
            get { return (object)GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(SliderButton));

        public event RoutedEventHandler Click;
        /// <summary>
        /// Raises Click again with this control as sender and the original event args. With no
        /// subscribers, nothing happens.
        /// </summary>
        private void onButtonClick(object sender, RoutedEventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        public States State
        {
            get { return (States)this.GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

    }
}
