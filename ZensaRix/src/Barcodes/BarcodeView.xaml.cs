/*
 * Code-behind for the barcode screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ZensaRix.Barcodes
{
    public partial class BarcodeView : UserControl
    {
        public BarcodeView()
        {
            InitializeComponent();
        }
    }
}
