/*
 * A command whose bound controls can be told to ask CanExecute again.
 */
using System.Windows.Input;
namespace RPA.ManagedBA
{
    public interface IRelayCommand : ICommand
    {
        void UpdateCanExecuteState();
    }
}
