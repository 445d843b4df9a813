/*
 * Code-behind for a WPF user control; its only work is loading the layout declared in the paired
 * XAML.
 */
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using GalviVan;
using static System.Reactive.Disposables.Disposable;
using static System.Reactive.Linq.Observable;

namespace ZensaRix.Performance.Track
{
    /// <summary>
    /// TrackView.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class TrackView : UserControl
    {
        public TrackView()
        {
            // Builds the XAML-declared elements; named parts stay null before this call.
            InitializeComponent();
        }
    }
}
