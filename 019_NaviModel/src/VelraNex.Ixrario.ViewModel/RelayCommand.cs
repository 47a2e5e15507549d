using System;

namespace VelraNex.Ixrario.ViewModel
{
    /// <summary>
    /// The command the Ixrario view models name: 039's Alvetro.Common.Licence.WPF.RelayCommand
    /// (action, optional condition) under the name they use.
    /// </summary>
    public class RelayCommand : Alvetro.Common.Licence.WPF.RelayCommand
    {
        public RelayCommand(Action execute) : base(execute) { }

        public RelayCommand(Action execute, Func<bool> canExecute) : base(execute, canExecute) { }
    }
}
