/*
 * Declares a command property for contractor reports and a private method that builds a dated
 * .xlsx file name from the organisation code.
 */
using System;

using Prism.Commands;

using Yummy.Types;
using Yummy.App;
using Yummy.Payroll;

namespace ZensaRix.Home
{
    public class AussieBattlerViewModel : BindableBase
    {
        private readonly FarmAppSettings farmApp;
        private readonly IAppConfig localConfig;

        public AussieBattlerViewModel() { }

        public AussieBattlerViewModel(FarmAppSettings farmApp, IAppConfig localConfig)
        {
        }

        public DelegateCommand ContractorReportsPreviousFYCommand { get; private set; }

        private async void ExecuteExportProdData()
        {
            // The yyyy-MM-dd format is zero-padded, so file names from different days sort in date
            // order.
            string localDate = DateTime.Today.ToString("yyyy-MM-dd");
            string fileName = $"{farmApp.Org.Code}_weekly_financial_report {localDate}.xlsx";
        }
    }
}
