/*
 * Adapts a delegate pair to WPF's ICommand. A null predicate makes CanExecute return true.
 * CanExecuteChanged subscriptions go to CommandManager.RequerySuggested, so WPF re-queries on its
 * own input triggers rather than on calls from this class.
 */
using System;
using System.Windows.Input;

namespace COMMON.Utilites
{
    public class DelegateCommand : ICommand
    {
        Action<object> execute;
        Func<object, bool> canExecute;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parametr)
        {
            return canExecute == null || canExecute(parametr);
        }

        public void Execute(object parametr)
        {
            execute(parametr);
        }
    }
}
