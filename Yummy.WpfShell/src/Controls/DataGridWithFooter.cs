using Dorrafen.Report.Wpf;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;

using System.Collections.Generic;

namespace Yummy.WpfShell.Controls
{
    public class FooterSpecification
    {
        public FooterSpecification() 
        {
            this.Aggregate = FooterAggregate.None;
            this.Format = "";
        }

        public FooterAggregate Aggregate { get; set; }
        public string Format { get; set; }
    }


    /// <summary>
    /// A DataGrid that forwards item, source and horizontal scroll changes to
    /// ColumnFootersPresenter so footer aggregates are rebuilt and stay aligned with the columns.
    /// </summary>
    public class DataGridWithFooter: DataGrid
    {
        public DataGridWithFooter()
        {
            ((INotifyCollectionChanged)Items).CollectionChanged += OnItemsCollectionChanged;
            // Each instance gets its own empty list so the shared metadata default is never used
            // and specifications are never shared between grids.
            FooterSpecifications = new List<FooterSpecification>();
        }

        #region FooterSpecifications
        public static readonly DependencyProperty FooterSpecificationsProperty
           = DependencyProperty.Register("FooterSpecifications", typeof(IEnumerable), typeof(DataGridWithFooter),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));



        /// <summary>
        /// Footer specifications 
        /// </summary>
        /// <remarks>
        /// Specify the aggregates (such as sum, total etc) to be presented as footers
        /// One object per column footer expected. If index is used, expected the same number for all rows.
        /// </remarks>
        public IEnumerable FooterSpecifications
        {
            get { return (IEnumerable)GetValue(FooterSpecificationsProperty); }
            set { SetValue(FooterSpecificationsProperty, value); }
        }

        #endregion

        #region FooterBorderBrush
        public static readonly DependencyProperty FooterBorderBrushProperty
            = DependencyProperty.Register("FooterBorderBrush", typeof(System.Windows.Media.Brush), typeof(DataGridWithFooter),
             new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 0, 0, 0))));

        /// <summary>
        /// the border brush of the footers.
        /// </summary>
        /// <remarks>
        /// Defaults to a solid color brush with color black.
        /// Using a dynamic brush can be slow performance at scroll.
        /// </remarks>
        public System.Windows.Media.Brush FooterBorderBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(FooterBorderBrushProperty); }
            set { SetValue(FooterBorderBrushProperty, value); }
        }
        #endregion
        
        #region FooterBorderThickness

        public static readonly DependencyProperty FooterBorderThicknessProperty
           = DependencyProperty.Register("FooterBorderThickness", typeof(Thickness), typeof(DataGridWithFooter),
            new FrameworkPropertyMetadata(new Thickness(0, 1, 0, 1)));

        /// <summary>
        /// the footer  border thickness.
        /// </summary>
        /// <remarks>
        /// Default is 0,1,0,1 (similar to an underline)
        /// </remarks>
        public Thickness FooterBorderThickness
        {
            get { return (Thickness)GetValue(FooterBorderThicknessProperty); }
            set { SetValue(FooterBorderThicknessProperty, value); }
        }
        #endregion

        #region FooterBackBrush

        public static readonly DependencyProperty FooterBackBrushProperty
          = DependencyProperty.Register("FooterBackBrush", typeof(Brush), typeof(DataGridWithFooter),
           new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 230, 230, 230))));

        /// <summary>
        /// the background brush for the footers.
        /// </summary>
        /// <remarks>
        /// defaults to a very light gray.
        /// Using a dynamic brush can be slow performance at scroll.
        /// </remarks>
        public Brush FooterBackBrush
        {
            get { return (Brush)GetValue(FooterBackBrushProperty); }
            set { SetValue(FooterBackBrushProperty, value); }
        }
        #endregion

        #region HorizontalScrollOffset90

        /// <summary>
        /// Read-only from the outside: its value only comes from the binding made in
        /// GetHorizontalOffset, and every change is pushed on to the footers presenter.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollOffset90Property = DependencyProperty.Register("HorizontalScrollOffset90", typeof(double), typeof(DataGridWithFooter), 
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnHorizontalScrollOffsetChanged)));


        private static void OnHorizontalScrollOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataGridWithFooter)d).NotifyFootersPresenter( d, "HorizontalScrollOffset90", e);
        }

        internal void NotifyFootersPresenter(DependencyObject d, string propertyName, DependencyPropertyChangedEventArgs e)
        {
            // There is no presenter until the template is applied; the callback runs on every scroll
            // offset change once the binding exists.
            this.ColumnFootersPresenter?.NotifyPropertyChanged(d, propertyName, e);
        }        

        /// <summary>
        /// the same as the HorizontalScrollOffset (the current column offset measured in pixels to the left of the header content) but notifies automatically when it changes
        /// </summary>
        /// <remarks>
        /// The ColumnFootersPresenter internally binds this to trigger making of the footers with scroll.
        /// This can be bound to to effect synchronization with alternative scrollables.
        /// </remarks>
        public double HorizontalScrollOffset90
        {
            get
            {
                return (double)GetValue(HorizontalScrollOffset90Property);
            }
        }
        #endregion
        
        #region ScrollViewer interactions

        protected ScrollViewer scrollViewer;

        public double GetHorizontalOffset()
        {
            // The scroll viewer is looked up and bound once, on the first call, because the
            // template part exists only after the template is applied.
            if (this.scrollViewer == null)
            {
                this.scrollViewer = this.GetTemplateChild("DG_ScrollViewer") as ScrollViewer;

                Binding scrollBinding = new Binding("ContentHorizontalOffset");
                scrollBinding.Source = scrollViewer;
                // Binding ContentHorizontalOffset makes scrolling raise the property callback,
                // which makes the footers follow the columns.
                this.SetBinding(DataGridWithFooter.HorizontalScrollOffset90Property, scrollBinding);

             }
            // Throws if the template has no part named DG_ScrollViewer.
            return this.scrollViewer.ContentHorizontalOffset;
        }
        
        #endregion

        public DataGridColumnFootersPresenter ColumnFootersPresenter
        {
            get
            {
                return this.columnFootersPresenter;
            }
            set
            {
                this.columnFootersPresenter = value;
            }
        }

        static DataGridWithFooter()
        {
            // Points the default style at this type so the grid's own template, with its footer
            // area, is applied.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridWithFooter), new FrameworkPropertyMetadata(typeof(DataGridWithFooter)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The footer row of the template (Themes/Generic.xaml); then the scroll offset is bound.
            this.ColumnFootersPresenter = this.GetTemplateChild("DG_ColumnFootersPresenter") as DataGridColumnFootersPresenter;
            this.GetHorizontalOffset();
        }

        // internals
        //
        protected DataGridColumnFootersPresenter columnFootersPresenter;
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            // The new source is sent to the footers presenter as an ItemsSource change so the
            // aggregates are computed again.
            this.NotifyFootersPresenter( this, "ItemsSource", new DependencyPropertyChangedEventArgs( ItemsControl.ItemsSourceProperty, oldValue, newValue));
        }


        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.ColumnFootersPresenter?.NotifyPropertyChanged("ItemsCollectionChanged");
        }
    }

}
