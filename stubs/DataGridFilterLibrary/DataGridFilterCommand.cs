// Plain stand-in for DataGridFilterCommand of the DataGridFilterLibrary, which no registry serves here.
// An always-enabled command that runs the action it was given.
using System;
using System.Windows.Input;

namespace DataGridFilterLibrary
{
    /// <summary>
    /// A command on a DataGrid's filter.
    /// </summary>
    public class DataGridFilterCommand : ICommand
    {
        private readonly Action<object> _action;

        public DataGridFilterCommand(Action<object> action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _action(parameter);
        }
    }
}
