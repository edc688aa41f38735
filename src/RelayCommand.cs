using System;
using System.Windows.Input;

namespace RPA.ManagedBA
{
    /// <summary>
    /// A command that runs a delegate. CanExecuteChanged follows CommandManager.RequerySuggested,
    /// so bound controls ask CanExecute again whenever WPF requeries commands.
    /// </summary>
    public class RelayCommand : IRelayCommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// A command built without a predicate can always run.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }

        /// <summary>
        /// Must run on the UI thread, as CancelEnabled does through the dispatcher.
        /// </summary>
        public void UpdateCanExecuteState()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
