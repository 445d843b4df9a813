/*
 * View model for the payroll home page, titled "Home", which runs its query routine each time the
 * page is navigated to. The logger comes from the constructor that takes one; the parameterless
 * constructor leaves it null.
 */
using Prism.Commands;
using GalviVan.UI;
using Yummy.Logging;
using Yummy.Payroll;
using Yummy.Types;

namespace ZensaRix.Payroll
{
    public class PayrollHomePageViewModel : NavigationViewModelBase
    {
        public PayrollHomePageViewModel()
        {
        }

        public PayrollHomePageViewModel(ILoggerFacade logger)
        {
            this.logger = logger;
        }

        IPayrollCostQuery payrollCostQuery;
        ILoggerFacade logger;
        //========= Command methods

        private async void RunQuery()
        {
        }
        
        //===== properties =====

        public DelegateCommand DoSomethingCommand { get; private set; }

        public override string Title
        {
            get { return "Home"; }
        }

        //============ events handlers ===========

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            // Runs after the base navigation handling; because RunQuery is async void, it is not
            // awaited here.
            RunQuery();
        }
    }

}
