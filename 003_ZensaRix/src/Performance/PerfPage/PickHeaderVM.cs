using GalviVan.Agronomy;
using Yummy.App;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Performance;
using Yummy.Picking;

namespace ZensaRix.Performance
{
    /// <summary>
    /// Header of the picking page: the general session header plus the picking figures of the
    /// session (kgs picked, rubbish, trays, punnets and the cost per kg, tray and punnet).
    /// </summary>
    public class PickHeaderVM : HeaderStatsViewModel
    {
        public PickHeaderVM(string title, BlockLocalQuery blockQuery, ICultivarQuery cultivarQuery, IRunnerGrowerQuery growerQuery,
            FarmAppSettings app, IEmployeeClient employeeQuery, IContractorQuery contractorQuery) : base(title) { }

        /// <summary>The session as a picking session; null for other sessions.</summary>
        public PickSession PickSession => Session as PickSession;
    }
}
