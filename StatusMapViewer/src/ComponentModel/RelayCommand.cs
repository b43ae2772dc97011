using System;
using System.Windows.Input;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;

namespace StatusMapViewer.ComponentModel
{
    /// <summary>
    /// A button's command: runs the action, and logs what it throws so the window stays open.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;

        public RelayCommand(Action execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            try
            {
                execute();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }
    }
}
