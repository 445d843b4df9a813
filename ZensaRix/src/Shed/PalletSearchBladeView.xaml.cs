/*
 * Code-behind for the pallet search blade view; it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ZensaRix.Shed;

public partial class PalletSearchBladeView : UserControl
{
    public PalletSearchBladeView()
    {
        InitializeComponent();
    }
}
