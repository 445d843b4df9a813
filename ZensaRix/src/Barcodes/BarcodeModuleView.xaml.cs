/*
 * Code-behind for a barcode module tab; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ZensaRix.Barcodes
{
    public partial class BarcodeModuleView : UserControl
    {
        public BarcodeModuleView()
        {
            InitializeComponent();
        }
    }
}
