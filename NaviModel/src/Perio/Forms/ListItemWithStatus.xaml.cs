/*
 * Code-behind for a WPF user control that shows one list row. It exposes State and Label as
 * dependency properties so they can be bound. Mouse-up events are passed on to the DataContext
 * when that object implements IListItemWithStatusCallback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NaviModel.Perio.Forms
{
    public partial class ListItemWithStatus : UserControl
    {
        /// <summary>
        /// Default metadata gives State the enum's default value until something binds or sets it.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            nameof(State),
            typeof(ItemStateType),
            typeof(ListItemWithStatus),
            new PropertyMetadata()
        );

        /// <summary>
        /// Label defaults to null under the default metadata, not an empty string.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label),
            typeof(string),
            typeof(ListItemWithStatus),
            new PropertyMetadata()
        );

        public ListItemWithStatus()
        {
            InitializeComponent();
        }

        public ItemStateType State
        {
            get => (ItemStateType) GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        public string Label
        {
            get => (string) GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Returns silently when DataContext is null or does not implement the callback
            // interface.
            if (!(DataContext is IListItemWithStatusCallback dataContext)) return;

            dataContext.OnMouseUp(sender, e);
        }

        private void OnSecondaryMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!(DataContext is IListItemWithStatusCallback dataContext)) return;

            dataContext.OnSecondaryMouseUp(sender, e);
        }
    }
}
