/*
 * Generic base for attached properties: a subclass names itself as Parent and picks a value type,
 * and gets its own attached Value property and one shared Instance. When Value changes on any
 * element, the static callback hands the element and the change to Instance, first to the
 * overridable OnValueChanged and then to the ValueChanged event.
 */
using System;
using System.Windows;

namespace PrisaVex.WpfControlLibrary.AttachedProperties
{
    public abstract class BaseAttachedProperty<Parent, Property> where Parent : BaseAttachedProperty<Parent, Property>, new()
    {
        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check.
        /// </summary>
        public event Action<DependencyObject, DependencyPropertyChangedEventArgs> ValueChanged = (sender, e) => { };

        public static Parent Instance { get; private set; } = new Parent();


        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached(
            "Value",
            typeof(Property),
            typeof(BaseAttachedProperty<Parent, Property>),
            new UIPropertyMetadata(OnValuePropertyChanged)
        );


        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseAttachedProperty<Parent, Property>.Instance.OnValueChanged(d, e);
            BaseAttachedProperty<Parent, Property>.Instance.ValueChanged(d, e);
        }

        public static Property GetValue(DependencyObject d) => (Property)d.GetValue(ValueProperty);

        public static void SetValue(DependencyObject d, Property value) => d.SetValue(ValueProperty, value);

        public virtual void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) { }
    }
}
