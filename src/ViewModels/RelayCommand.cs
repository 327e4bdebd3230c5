/*
 * Wraps a delegate as an always-executable ICommand. CanExecuteChanged discards its handlers, and
 * the parameterless constructor ignores the command parameter.
 */
using System;
using System.Windows.Input;

namespace BrileBex.ViewModels;

public sealed class RelayCommand : ICommand
{
    private readonly Action<object?> _execute;

    public RelayCommand(Action<object?> execute) => _execute = execute;
    public RelayCommand(Action execute) : this(_ => execute()) { }

    public event EventHandler? CanExecuteChanged { add { } remove { } }
    public bool CanExecute(object? parameter) => true;
    public void Execute(object? parameter) => _execute(parameter);
}
