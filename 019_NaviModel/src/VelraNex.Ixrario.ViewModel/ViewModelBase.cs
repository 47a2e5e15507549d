using System.ComponentModel;

namespace VelraNex.Ixrario.ViewModel
{
    /// <summary>
    /// Base of the Ixrario view models: raises PropertyChanged for the name a setter passes.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
