/*
 * Prints a list of label controls, one per page, and edits the settings that place them.
 * MinimalistPaginator gives WPF printing one page per control. GetPage wraps the control in a new
 * container sized to the outer page, applies padding, alignment, offset and rotation from the two
 * option objects, then lays it out. MinimalPrintOptionsVM keeps those settings as raw text for
 * binding and turns the text into option objects in ReadInput. Load fills the text back from
 * option objects, and Save and the config Load store and restore the settings in an IAppConfig
 * under keys built from a caller prefix and property names.
 */
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using Yummy.App;
using Yummy.Types;

namespace Yummy.WpfShell.Print
{
    /// <summary>
    /// The page count is fixed at one page per label, and each page is built on demand in GetPage,
    /// so nothing is measured until printing asks for that page.
    /// </summary>
    public class MinimalistPaginator : DocumentPaginator
    {
        /// <summary>
        /// Both option objects are read again for every page, so all pages share the same size,
        /// offset, padding, alignment and rotation.
        /// </summary>
        protected PrintOptionsOuterContainer optionsOuter;
        protected PrintOptionsInner optionsInner;

        /// <summary>
        /// Starts as the outer width and height passed through WpfUnits.MmToDots and can be
        /// replaced through PageSize. Replacing it changes the measure and arrange size and the
        /// declared page size, but PerformTransform still sizes the container from the options.
        /// </summary>
        protected Size pageSize;
        protected readonly DocumentPaginatorSource source;
        /// <summary>
        /// Holds only the container built by the most recent GetPage call; each call replaces it.
        /// </summary>
        protected FrameworkElement containerVisual;
        /// <summary>
        /// Holds one control per page, in page order; the list reference is kept as given, so later
        /// changes to the list change the page count.
        /// </summary>
        protected IList<UserControl> labels;


        /// <summary>
        /// Both option objects are required, and a null one throws ArgumentNullException; the label
        /// list is stored without a check.
        /// </summary>
        public MinimalistPaginator(IList<UserControl> labels, PrintOptionsOuterContainer optionsOuter, PrintOptionsInner optionsInner)
        {

            this.optionsOuter = optionsOuter ?? throw new ArgumentNullException("optionsOuter");
            this.optionsInner = optionsInner ?? throw new ArgumentNullException("optionsInner");
            this.pageSize = new Size(WpfUnits.MmToDots(optionsOuter.Width), WpfUnits.MmToDots(optionsOuter.Height));

            this.labels = labels;
            // Created once, so Source always returns the same wrapper, which points back to this
            // paginator.
            this.source = new DocumentPaginatorSource(this);

        }//ctor

        /// <summary>
        /// An index outside 0 to Count-1 gives DocumentPage.Missing; with three labels, pages 0, 1
        /// and 2 exist and page 3 is Missing.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            if (pageNumber < 0 || pageNumber >= labels.Count)
            {
                return DocumentPage.Missing;
            }

            var control = labels[pageNumber];
            this.containerVisual = PerformTransform(control, optionsOuter, optionsInner);
            // The container has no window or parent, so layout is run by hand before the printer
            // renders it: Measure, then Arrange over the full page rectangle, then UpdateLayout.
            this.containerVisual.Measure(this.pageSize);
            this.containerVisual.Arrange(new Rect(new Point(), this.pageSize));
            this.containerVisual.UpdateLayout();

            // The bleed and content boxes both cover the whole page from the top-left corner, so
            // no margin is declared to the printing system.
            var bleedBox = new Rect(new Point(0, 0), this.pageSize);
            var contentBox = new Rect(new Point(0, 0), this.pageSize);
            return new DocumentPage(this.containerVisual, this.pageSize, bleedBox, contentBox);
        }//GetPage

        /// <summary>
        /// The count is reported as final whenever a label list exists, because pages map
        /// one-to-one onto labels.
        /// </summary>
        public override bool IsPageCountValid
        {
            get
            {
                return this.labels != null;
            }
        }//IsPageCountValid

        /// <summary>
        /// Zero when there is no list, otherwise one page per label.
        /// </summary>
        public override int PageCount
        {
            get
            {
                if (this.labels != null)
                {
                    return this.labels.Count;
                }
                return 0;
            }
        }//PageCount

        public override Size PageSize
        {
            get
            {
                return pageSize;
            }
            set
            {
                this.pageSize = value;
            }
        }//PageSize

        public override IDocumentPaginatorSource Source
        {
            get
            {
                return source;
            }
        }//Source

        /// <summary>
        /// Minimal IDocumentPaginatorSource that only exposes the paginator it was created with.
        /// </summary>
        protected class DocumentPaginatorSource : IDocumentPaginatorSource
        {
            public DocumentPaginator DocumentPaginator { get; private set; }

            public DocumentPaginatorSource(DocumentPaginator paginator)
            {
                this.DocumentPaginator = paginator;
            }
        }//DocumentPaginatorSource

        /// <summary>
        /// Builds a new UserControl sized to the outer width and height, with outer padding and
        /// content alignment, and holding the label. The label is changed in place: Width and
        /// Height are set only when the inner option has a value, otherwise they keep what they
        /// had, and its LayoutTransform is replaced on every call.
        /// </summary>
        protected static UserControl PerformTransform(Control control, PrintOptionsOuterContainer optionsOuter, PrintOptionsInner optionsInner)
        {
            var containerVisual = new UserControl();
            double offsetX = WpfUnits.MmToDots(optionsOuter.OffsetX);
            double offsetY = WpfUnits.MmToDots(optionsOuter.OffsetY);

            containerVisual.Width = WpfUnits.MmToDots(optionsOuter.Width);
            containerVisual.Height = WpfUnits.MmToDots(optionsOuter.Height);
            containerVisual.Padding = WpfUnits.MmToDots(optionsOuter.Padding);
            containerVisual.HorizontalContentAlignment = optionsOuter.HorizontalContentAlignment;
            containerVisual.VerticalContentAlignment = optionsOuter.VerticalContentAlignment;

            if (optionsInner.Width.HasValue)
            {
                control.Width = WpfUnits.MmToDots(optionsInner.Width.Value);
            }

            if (optionsInner.Height.HasValue)
            {
                control.Height = WpfUnits.MmToDots(optionsInner.Height.Value);
            }            
            
            // Rotation is a LayoutTransform on the label, so layout sees the rotated bounds: at 90
            // degrees a 50 by 30 label takes 30 by 50 of space, and padding and alignment act on
            // that. The offset is a RenderTransform on the container, so it moves the finished
            // page drawing without changing measurement.
            var transformGroup = new TransformGroup();
            var transformRotate = new TransformGroup();
            transformRotate.Children.Add(new RotateTransform(optionsInner.Rotation));
            transformGroup.Children.Add(new TranslateTransform(offsetX, offsetY));

            control.LayoutTransform = transformRotate;
            containerVisual.RenderTransform = transformGroup;

            // A WPF element can have only one logical parent, so the label is released from the
            // container of an earlier GetPage call before it is placed in the new one; only a
            // ContentControl parent is released this way.
            if (control.Parent is ContentControl previousContainer)
            {
                previousContainer.Content = null;
            }
            containerVisual.Content = control;
            return containerVisual;
        }//PerformTransform
    }//MinimalistPaginator

    /// <summary>
    /// Every input stays as the typed string, and parsing, with its defaults, happens only in
    /// ReadInput.
    /// </summary>
    public class MinimalPrintOptionsVM : BindableBase
    {
        private string outerWidthInput;
        /// <summary>
        /// Each setter raises the change notification on every assignment, even when the value is
        /// the same.
        /// </summary>
        public string OuterWidthInput
        {
            get { return outerWidthInput; }
            set { outerWidthInput = value; OnPropertyChanged(nameof(OuterWidthInput)); }
        }//OuterWidthInput

        private string outerHeightInput;
        public string OuterHeightInput
        {
            get { return outerHeightInput; }
            set { outerHeightInput = value; OnPropertyChanged(nameof(OuterHeightInput)); }
        }//OuterHeightInput

        private string outerOffsetXInput ;
        public string OuterOffsetXInput
        {
            get => outerOffsetXInput;
            set { outerOffsetXInput = value;  OnPropertyChanged(nameof(OuterOffsetXInput)); }
        }//OuterOffsetXInput

        private string outerOffsetYInput;
        public string OuterOffsetYInput
        {
            get => outerOffsetYInput;
            set { outerOffsetYInput = value; OnPropertyChanged(nameof(OuterOffsetYInput)); }
        }//OuterOffsetYInput

        private string outerPaddingInput;
        public string OuterPaddingInput
        {
            get => outerPaddingInput;
            set { outerPaddingInput = value; OnPropertyChanged(nameof(OuterPaddingInput)); }
        }//OuterPaddingInput

        private string innerWidthInput;
        public string InnerWidthInput
        {
            get { return innerWidthInput; }
            set { innerWidthInput = value; OnPropertyChanged(nameof(InnerWidthInput)); }
        }//InnerWidthInput

        private string innerHeightInput;
        public string InnerHeightInput
        {
            get { return innerHeightInput; }
            set { innerHeightInput = value; OnPropertyChanged(nameof(InnerHeightInput)); }
        }//InnerHeightInput

        private string innerRotationInput;
        public string InnerRotationInput
        {
            get { return innerRotationInput; }
            set { innerRotationInput = value; OnPropertyChanged(nameof(InnerRotationInput)); }
        }//InnerRotationInput        

        /// <summary>
        /// The alignment choices are taken from the current item of these views; ReadInput reads
        /// that item and Load moves it.
        /// </summary>
        public ListCollectionView HAlignList { get; private set; }
        public ListCollectionView VAlignList { get; private set; }

        /// <summary>
        /// Turns the current text into option objects without throwing. Outer width and height
        /// default to 80, offsets and rotation default to 0, and inner width and height stay null
        /// unless their text parses. Parsing uses the current culture, the same one ToString uses
        /// in Load.
        /// </summary>
        public (PrintOptionsOuterContainer, PrintOptionsInner) ReadInput()
        {
            double width = 80;
            double height = 80;

            double offsetX = 0;
            double offsetY = 0;

            Thickness padding = new();
            // CurrentItem holds a boxed enum value that the cast unboxes; a null current item,
            // meaning nothing is selected, becomes Stretch.
            var hAlign = this.HAlignList.CurrentItem == null ? HorizontalAlignment.Stretch : (HorizontalAlignment)this.HAlignList.CurrentItem;
            var vAlign = this.VAlignList.CurrentItem == null ? VerticalAlignment.Stretch : (VerticalAlignment)this.VAlignList.CurrentItem;

            double? innserWidth = null;
            double? innerHeight = null;
            double rotation = 0;

            // TryParse sets its output to 0 on failure, so width and height are reset to the 80
            // default; offsets and rotation fall back to 0.
            if (!double.TryParse(outerWidthInput, out width))
            {
                width = 80;
            }

            if (!double.TryParse(outerHeightInput, out height))
            {
                height = 80;
            }

            _ = double.TryParse(outerOffsetXInput, out offsetX);

            _ = double.TryParse(outerOffsetYInput, out offsetY);

            // WpfUnits.ParseThickness decides the result for empty or malformed padding text.
            padding = WpfUnits.ParseThickness(outerPaddingInput);

            // Inner sizes stay nullable. When their text does not parse, the label keeps its own
            // size when printed, since PerformTransform only sets sizes that have values.
            if (double.TryParse(innerWidthInput, out var iwOut))
            {
                innserWidth = iwOut;
            }

            if (double.TryParse(innerHeightInput, out var ihOut))
            {
                innerHeight = ihOut;
            }

            _ = double.TryParse(innerRotationInput, out rotation);

            var outer = new PrintOptionsOuterContainer(width, height, offsetX, offsetY, hAlign, vAlign, padding);
            var inner = new PrintOptionsInner(innserWidth, innerHeight, rotation);

            
            return (outer, inner);
        }//ReadInput

        /// <summary>
        /// Fills the text inputs with ToString, so a null inner width or height becomes empty text,
        /// which ReadInput turns back into null. Each assignment raises its own change
        /// notification.
        /// </summary>
        public void Load(PrintOptionsOuterContainer outer, PrintOptionsInner inner)
        {

         OuterWidthInput = outer.Width.ToString();
        OuterHeightInput = outer.Height.ToString();
        OuterOffsetXInput = outer.OffsetX.ToString();
        OuterOffsetYInput = outer.OffsetY.ToString();
        OuterPaddingInput = outer.Padding.ToString();

        InnerWidthInput = inner.Width.ToString();
        InnerHeightInput = inner.Height.ToString();
        InnerRotationInput = inner.Rotation.ToString();

        // MoveCurrentTo selects the alignment in each view, and ReadInput later reads it back from
        // CurrentItem.
        this.HAlignList.MoveCurrentTo(outer.HorizontalContentAlignment);
            this.VAlignList.MoveCurrentTo(outer.VerticalContentAlignment);
        }//Load

        /// <summary>
        /// Stores the parsed values rather than the raw text, so the stored values are the ones
        /// ReadInput would print with. Each key is the prefix followed by a property name: prefix
        /// "Tray" gives "TrayOuterWidthInput". The config is saved once, after every value is set.
        /// </summary>
        public async Task Save(IAppConfig config, string keyPrefixContext)
        {
            var (outer, inner) = this.ReadInput();
            config.Set(keyPrefixContext + nameof(this.OuterWidthInput), outer.Width);
            config.Set(keyPrefixContext + nameof(this.OuterHeightInput), outer.Height);
            config.Set(keyPrefixContext + nameof(this.OuterOffsetXInput), outer.OffsetX);
            config.Set(keyPrefixContext + nameof(this.OuterOffsetYInput), outer.OffsetY);
            // Padding and the alignments are stored as text; the other values go in as doubles,
            // and the inner sizes as nullable doubles.
            config.Set(keyPrefixContext + nameof(this.OuterPaddingInput), outer.Padding.ToString());
            config.Set(keyPrefixContext + nameof(outer.HorizontalContentAlignment), outer.HorizontalContentAlignment.ToString());
            config.Set(keyPrefixContext + nameof(outer.VerticalContentAlignment), outer.VerticalContentAlignment.ToString());

            config.Set(keyPrefixContext + nameof(this.InnerWidthInput), inner.Width);
            config.Set(keyPrefixContext + nameof(this.InnerHeightInput), inner.Height);
            config.Set(keyPrefixContext + nameof(this.InnerRotationInput), inner.Rotation);

            await config.Save();
        }//Save

        /// <summary>
        /// Reads the keys Save writes, with the same defaults ReadInput uses: 80 for outer width
        /// and height, 0 for offsets and rotation, and null inner sizes when absent. It then fills
        /// the inputs through the other Load overload.
        /// </summary>
        public void Load(IAppConfig config, string keyPrefixContext)
        {
            var configOuterWidthInput = config.GetDouble(keyPrefixContext + nameof(this.OuterWidthInput)) ?? 80;
            var configOuterHeightInput = config.GetDouble(keyPrefixContext + nameof(this.OuterHeightInput)) ?? 80;
            var configOuterOffsetXInput = config.GetDouble(keyPrefixContext + nameof(this.OuterOffsetXInput)) ?? 0;
            var configOuterOffsetYInput = config.GetDouble(keyPrefixContext + nameof(this.OuterOffsetYInput)) ?? 0;
            var configOuterPaddingInput = WpfUnits.ParseThickness(config.Get(keyPrefixContext + nameof(this.OuterPaddingInput)));

            //Containers
            var configHorizontalContentAlignment = config.Get(keyPrefixContext + nameof(PrintOptionsOuterContainer.HorizontalContentAlignment));
            var configVerticalContentAlignment = config.Get(keyPrefixContext + nameof(PrintOptionsOuterContainer.VerticalContentAlignment));

            var configInnerWidthInput = config.GetDouble(keyPrefixContext + nameof(this.InnerWidthInput));
            var configInnerHeightInput = config.GetDouble(keyPrefixContext + nameof(this.InnerHeightInput));
            var configInnerRotationInput = config.GetDouble(keyPrefixContext + nameof(this.InnerRotationInput)) ?? 0;

            var configHorizontalContentAlignmentEnum = HorizontalAlignment.Stretch;
            // Save stored the alignments as enum names, so they are parsed back by name here.
            Enum.TryParse(configHorizontalContentAlignment, out configHorizontalContentAlignmentEnum);
            var configVerticalContentAlignmentEnum = VerticalAlignment.Stretch;
            Enum.TryParse(configVerticalContentAlignment, out configVerticalContentAlignmentEnum);


            PrintOptionsOuterContainer configOuter = new PrintOptionsOuterContainer(
                configOuterWidthInput, configOuterHeightInput, configOuterOffsetXInput, configOuterOffsetYInput, 
                configHorizontalContentAlignmentEnum, configVerticalContentAlignmentEnum, configOuterPaddingInput
                );
            PrintOptionsInner configInner = new PrintOptionsInner(
                configInnerWidthInput,
                configInnerHeightInput, 
                configInnerRotationInput
                );            
            this.Load(configOuter, configInner);

        }//Load
    }//MinimalPrintOptionsVM
}//Yummy.WpfShell.Print
