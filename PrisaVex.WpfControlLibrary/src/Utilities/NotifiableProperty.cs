namespace PrisaVex.WpfControlLibrary.Utilities
{
    /// <summary>
    /// One bindable value (bind to "X.Property"); setting it notifies the binding.
    /// </summary>
    public class NotifiableProperty<T> : NotifyProperyChangedBase
    {
        private T property;

        public T Property
        {
            get => property;
            set => SetProperty(ref property, value);
        }
    }
}
