// Stand-in for Prism's Prism.Commands (Prism.Core is not served by NuGet here): only the members this code calls.
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// ICommand over delegates. CanExecuteChanged is raised on the synchronization context the
    /// command was made on (the UI thread), as Prism does.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        protected DelegateCommandBase(Action<object> execute, Func<object, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null) return;
            if (synchronizationContext != null && synchronizationContext != SynchronizationContext.Current)
                synchronizationContext.Post(_ => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        void ICommand.Execute(object parameter) => execute(parameter);
        bool ICommand.CanExecute(object parameter) => canExecute(parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action executeMethod;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
            : base(_ => executeMethod(), _ => canExecuteMethod?.Invoke() ?? true)
        {
            this.executeMethod = executeMethod;
        }

        public void Execute() => executeMethod();
    }

    /// <summary>A binding hands over object; a null for a value type becomes its default.</summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
            : base(p => executeMethod(p == null ? default : (T)p), p => canExecuteMethod?.Invoke(p == null ? default : (T)p) ?? true)
        {
        }
    }
}
