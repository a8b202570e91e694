using System;
using System.Windows.Input;

namespace Common.Input
{
    /// <summary>
    /// Command over a delegate. CanExecute is a property the owner sets; a change raises
    /// CanExecuteChanged.
    /// </summary>
    public class RoutedCommand : ICommand
    {
        private readonly Action<object> execute;
        private bool _CanExecute = true;

        public RoutedCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute
        {
            get { return _CanExecute; }
            set
            {
                _CanExecute = value;
                if (this.CanExecuteChanged != null)
                    this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            return this.CanExecute;
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }
    }
}
