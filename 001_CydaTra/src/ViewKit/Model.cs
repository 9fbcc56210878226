using System;
using System.Windows.Input;

namespace ViewKit
{
    public enum DisplayableStatus
    {
        Off,
        On,
        Error,
        Success
    }

    /// <summary>
    /// A row that a list of the kit (HighlightListViewController) can show.
    /// </summary>
    public interface IDisplayable
    {
        string Title { get; }
        string Subtitle { get; }
        UISymbol Icon { get; }
        UISymbol SelectedIcon { get; }
        UISymbol AccessoryIcon { get; }
        string AccessoryText { get; }
        DisplayableStatus? Status { get; }
    }

    /// <summary>
    /// An item that may stand for a separator line in a list or menu.
    /// </summary>
    public interface ISeparableItem
    {
        bool IsSeparator { get; }
    }

    /// <summary>
    /// The position of an element in nested lists: one index per level, outermost first.
    /// </summary>
    public class IndexPath
    {
        public int[] Indexes { get; }

        public IndexPath(params int[] indexes)
        {
            Indexes = indexes;
        }
    }

    public interface IndexedElement
    {
        IndexPath IndexPath { get; set; }
    }

    /// <summary>
    /// A command that runs a delegate; it is re-queried whenever WPF re-queries commands.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> ExecuteAction;
        private readonly Func<object, bool> CanExecuteFunction;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            ExecuteAction = execute;
            CanExecuteFunction = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteFunction(parameter);
        }

        public void Execute(object parameter)
        {
            ExecuteAction(parameter);
        }
    }
}
