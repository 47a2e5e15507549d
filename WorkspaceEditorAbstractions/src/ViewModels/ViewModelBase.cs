/*
 * Base for view models. It raises PropertyChanged, and the compiler fills in the calling member's
 * name when none is given. SetField stores a new value and raises the event only when the value
 * differs under the type's default equality.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WorkspaceEditorAbstractions.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>OnPropertyChanged under the name the Ixrario view models (002) call.</summary>
        protected void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                // An equal value is neither stored nor announced, and false tells the caller that
                // nothing changed.
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
