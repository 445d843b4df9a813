using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace Yummy.WpfShell.Common
{
    /// <summary>
    /// View model for the offline screen; the retry command is bound but its handler does nothing.
    /// </summary>
    public class NoInternetViewModel: BindableBase
    {
        public NoInternetViewModel()
        {
            this.RetryCommand = new DelegateCommand(ExecuteRetry);
        }

        public DelegateCommand RetryCommand { get; private set; }

        private void ExecuteRetry()
        {
        }
    }

}
