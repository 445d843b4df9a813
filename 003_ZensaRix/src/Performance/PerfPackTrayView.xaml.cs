using System.Windows;
using System.Windows.Controls;
using GalviVan.Common;
using Dorrafen.Report.Excel;
using Yummy.CommonWindow;
using Dorrafen.Report;

namespace ZensaRix.Performance
{
    /// <summary>
    /// Interaction logic for PerfPackTrayView.xaml
    /// </summary>
    public partial class PerfPackTrayView : UserControl
    {
        public PerfPackTrayView()
        {
            // Loads the markup; dailyPackTrayPerfGrid stays null until this call returns.
            InitializeComponent();
        }
    }
}
