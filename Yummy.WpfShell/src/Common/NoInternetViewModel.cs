using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Yummy.Sync;

namespace Yummy.WpfShell.Common
{
    /// <summary>
    /// View model for the offline screen; Retry asks the sync master to pull, and a pull that comes
    /// up to date takes the screen away.
    /// </summary>
    public class NoInternetViewModel: BindableBase
    {
        private readonly ISyncMaster syncMaster;

        public NoInternetViewModel(ISyncMaster syncMaster)
        {
            this.syncMaster = syncMaster;
            this.RetryCommand = new DelegateCommand(ExecuteRetry);
        }

        public DelegateCommand RetryCommand { get; private set; }

        private async void ExecuteRetry()
        {
            await syncMaster.PullChanges();
        }
    }

}
