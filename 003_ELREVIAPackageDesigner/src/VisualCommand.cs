/*
 * Pairs a display name with a RelayCommand<object> and exposes it as an ICommand for binding.
 * Without canExecute the command is always executable, and Icon is never set in this class, so it
 * stays null. NotifyCanExecuteChanged forwards to the wrapped command so that bound controls
 * re-query it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace ELREVIA.PackageDesigner
{
    [ExcludeFromCodeCoverage]
    public sealed class VisualCommand : IVisualCommand
    {
        private readonly RelayCommand<object> _command;

        public string Name { get; }

        public Icon Icon { get; }

        public ICommand Command => _command;

        public VisualCommand(string name, Action<object> execute, Predicate<object> canExecute = null)
        {
            Name = name;

            _command = canExecute == null ? new RelayCommand<object>(execute) : new RelayCommand<object>(execute, canExecute);
        }

        public void NotifyCanExecuteChanged()
        {
            _command.NotifyCanExecuteChanged();
        }
    }
}
