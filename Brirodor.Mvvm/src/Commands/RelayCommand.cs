using System;
using System.Windows.Input;

namespace Brirodor.Mvvm.Commands
{
    /// <summary>
    /// Command relaying to delegates; CanExecuteChanged follows CommandManager.RequerySuggested,
    /// so CommandManager.InvalidateRequerySuggested refreshes it.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="execute">Action run by Execute.</param>
        /// <param name="canExecute">Condition checked by CanExecute.</param>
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

        public bool CanExecute(object parameter)
        {
            return canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
