// Stands for Microsoft.Xaml.Behaviors.Wpf's TriggerAction<T>: an action attached to an element of type T that a
// trigger runs with the trigger's argument (for an event trigger, the event's arguments).
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class TriggerAction<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>The element the action is attached to (null when detached).</summary>
        public T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (!(dependencyObject is T t))
                throw new InvalidOperationException("A " + GetType().Name + " can only be attached to a " + typeof(T).Name);
            AssociatedObject = t;
        }

        public void Detach()
        {
            AssociatedObject = null;
        }

        /// <summary>Runs the action with the trigger's argument.</summary>
        public void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }
}
