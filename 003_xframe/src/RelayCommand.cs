using System;
using System.ComponentModel;
using System.Windows.Input;

namespace xframe
{
	/// <summary>
	/// A command whose CanExecute is asked again whenever a property of the view model changes.
	/// </summary>
	public class RelayCommand : ICommand
	{
		readonly Action<object> _execute;
		readonly Func<object, bool> _canExecute;

		public RelayCommand (Action<object> execute, Func<object, bool> canExecute, INotifyPropertyChanged viewModel)
		{
			_execute = execute;
			_canExecute = canExecute;
			if (viewModel != null) {
				viewModel.PropertyChanged += (s, e) => CanExecuteChanged?.Invoke (this, EventArgs.Empty);
			}
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute (object parameter)
		{
			return _canExecute == null || _canExecute (parameter);
		}

		public void Execute (object parameter)
		{
			_execute (parameter);
		}
	}
}
