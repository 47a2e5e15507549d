using System;
using System.Windows.Input;

namespace PrisaVex.WpfControlLibrary.Utilities
{
    /// <summary>
    /// Base for commands that can always run; a subclass gives only Execute.
    /// </summary>
    public abstract class CommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public virtual bool CanExecute(object parameter) => true;

        public abstract void Execute(object parameter);
    }
}
