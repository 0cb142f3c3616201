/*
 * Wraps delegates as a WPF ICommand. Execute passes the command parameter to the action, and
 * CanExecute calls the parameterless evaluator. CanExecuteChanged relies on CommandManager's
 * global requery instead of being raised by the command itself.
 */
namespace PelreRex.Commands
{
    using System;
    using System.Windows.Input;

    public class RelayCommand : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public RelayCommand(Action<object> methodToExecute = null, Func<bool> canExecuteEvaluator = null)
        {
            this.methodToExecute = methodToExecute;
            this.canExecuteEvaluator = canExecuteEvaluator;
        }

        public bool CanExecute(object parameter)
        {
            // With no evaluator the command is always enabled; the parameter is never passed to
            // the evaluator.
            if (this.canExecuteEvaluator == null)
            {
                return true;
            }

            return this.canExecuteEvaluator();
        }

        public void Execute(object parameter)
        {
            // A command built without an action does nothing when executed.
            if (methodToExecute != null)
            {
                this.methodToExecute(parameter);
            }
        }

        Action<object> methodToExecute;

        Func<bool> canExecuteEvaluator;
    }
}
