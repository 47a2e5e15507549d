using System;
using System.Windows.Input;

namespace Alvetro.Utils.WPF
{
    /// <summary>
    /// The command 019's view models name: 039's Alvetro.Common.Licence.WPF.RelayCommand (parameterless
    /// or parameter-taking action, optional condition) under the name they use.
    /// </summary>
    public class RelayCommand : Alvetro.Common.Licence.WPF.RelayCommand
    {
        public RelayCommand(Action execute) : base(execute) { }

        public RelayCommand(Action execute, Func<bool> canExecute) : base(execute, canExecute) { }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null) : base(execute, canExecute) { }
    }

    /// <summary>
    /// Command whose action and condition take the command parameter as <typeparamref name="T"/>;
    /// without a condition it can always run. WPF re-queries the condition through CommandManager.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(cast(parameter));
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute(cast(parameter));
        }

        private static T cast(object parameter)
        {
            return parameter is T t ? t : default(T);
        }
    }
}
