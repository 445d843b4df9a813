/*
 * Supplies an ISessionAction titled "Rates" that takes a session and its worker pay records
 * through LoadSession and offers Clear.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Performance;

namespace ZensaRix.Performance
{
    /// <summary>
    /// Session action shown under the title "Rates".
    /// </summary>
    public class RateActionVM : BindableBase, ISessionAction
    {
        public RateActionVM()
        {
            // Title has a private setter and is set only here, so it stays "Rates" for the life of
            // the object.
            Title = "Rates";
        }


        public string Title { get; private set; }
        public DelegateCommand<object> SnapOnCommand { get; private set; }
        private void ExecuteSnapOn(object param)
        {
            
        }

        private DateTime workDay;

        public async Task LoadSession(ISessionStats session, IEnumerable<PerfWorkerPay> sessionRecords)
        {

        }

        public void Clear()
        {
        }
    }
}
