/*
 * Code-behind that only initializes the quality view's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ZensaRix.Quality;

public partial class QualityView : UserControl
{
    public QualityView()
    {
        InitializeComponent();
    }
}
