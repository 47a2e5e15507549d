/*
 * Wraps delegates as a WPF ICommand, either as a parameterless action or as one that receives the
 * command parameter. Execute checks CanExecute again before invoking whichever action was stored.
 * CanExecuteChanged subscriptions are forwarded to CommandManager.RequerySuggested, so WPF
 * re-queries availability on its own or after RaiseCanExecuteChanged.
 */
using ZenbeDex;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Alvetro.Common.Licence.WPF
{
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Set only by the parameterless constructors; the object-taking constructor leaves this
        /// null, so Execute falls through to executeParam.
        /// </summary>
        private Action execute;

        private Action<object> executeParam;


        private Func<bool> canExecute;

        private Func<object, bool> canExecuteParam;


        public RelayCommand(Action execute)
          : this(execute, (Func<bool>)null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            this.executeParam = execute;
            this.canExecuteParam = canExecute;
        }

        public void Execute(object parameter)
        {
            // CanExecute is checked again here so that calling Execute directly does nothing while
            // the command is disabled.
            if (CanExecute(parameter) && execute != null)
            {
                execute();
            }
            else
            {

               if(CanExecute(parameter) && executeParam != null)
                {
                    executeParam(parameter);
                }
            }
        }
        public bool CanExecute(object parameter)
        {
            if (canExecute == null && canExecuteParam == null)
            {
                return true;
            }
            // The constructors never set both predicates, so whichever is non-null decides the
            // result.
            if (canExecute != null)
            {
                return canExecute();
            }

            return canExecuteParam(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // With no predicate the command is always enabled, so no handler is registered;
                // remove applies the same test.
                if (canExecute != null || canExecuteParam != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (canExecute != null || canExecuteParam != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }

        }
        public void RaiseCanExecuteChanged()
        {
            // Raises RequerySuggested for every command listening to it, not only this one.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
