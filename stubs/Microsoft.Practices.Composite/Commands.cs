// Stand-in for Microsoft.Practices.Composite.Presentation.Commands (Prism 2): DelegateCommand<T>.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null) { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter) => _canExecuteMethod == null || _canExecuteMethod(parameter);
        public void Execute(T parameter) => _executeMethod(parameter);
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter == null ? default(T) : (T)parameter);
        void ICommand.Execute(object parameter) => Execute(parameter == null ? default(T) : (T)parameter);
    }
}

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    /// <summary>
    /// A command that runs every registered command; it can run only when all of them can.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly System.Collections.Generic.List<ICommand> _registeredCommands = new System.Collections.Generic.List<ICommand>();

        public event EventHandler CanExecuteChanged;

        /// <summary>A copy, so callers may unregister while walking it.</summary>
        public System.Collections.Generic.IList<ICommand> RegisteredCommands
        {
            get { lock (_registeredCommands) return _registeredCommands.ToArray(); }
        }

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            lock (_registeredCommands)
            {
                if (_registeredCommands.Contains(command)) return;
                _registeredCommands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (_registeredCommands) removed = _registeredCommands.Remove(command);
            if (!removed) return;
            command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual bool CanExecute(object parameter)
        {
            var commands = RegisteredCommands;
            if (commands.Count == 0) return false;
            foreach (var command in commands)
            {
                if (!command.CanExecute(parameter)) return false;
            }
            return true;
        }

        public virtual void Execute(object parameter)
        {
            foreach (var command in RegisteredCommands)
            {
                command.Execute(parameter);
            }
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e) => OnCanExecuteChanged();

        protected virtual void OnCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
