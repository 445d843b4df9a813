/*
 * Runs the barcode printing screen. BarcodeViewModel presents a list of modules as tabs and calls
 * the current module's LoadAsync on navigation and on every tab change. Each module turns its
 * inputs into (caption, Scancode) pairs in MakeLabels, or sets Message and returns nothing when an
 * input is missing. BarcodeModule.ExecutePrint repeats each pair by Copies and hands the list to
 * PlainBarcodeGenerator. The generator gets a print queue and page size from its RegularPrinter
 * and prints one StackPanel per label through LabelPages. Numbered modules draw their numbers from
 * Range, which checks From and To.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Prism.Commands;
using GalviVan.DataStore;
using GalviVan.UI;
using Yummy.Agronomy;
using Yummy.App;
using Yummy.Employees;
using Yummy.Hardware;
using Yummy.List;
using Yummy.Packing;
using Yummy.Picking;
using Yummy.Work;
using Yummy.Work.Planting;
using ZensaRix.Printing;

namespace ZensaRix.Barcodes
{
    /// <summary>
    /// Prints barcode labels, one per page, on the barcode printer: the code in the Code 128 font
    /// with its caption beneath.
    /// </summary>
    public class PlainBarcodeGenerator
    {
        private readonly RegularPrinter printer;
        /// <summary>
        /// One encoder serves every page; it turns a Scancode into characters of its display font,
        /// including the start and stop symbols.
        /// </summary>
        private readonly IBarcode1DEncoder encoder = new Code128BEncoder();

        public PlainBarcodeGenerator(RegularPrinter printer)
        {
            this.printer = printer;
        }

        public RegularPrinter Printer => printer;

        /// <summary>
        /// Returns the number of labels sent, copies included, or 0 without printing when GetQueue
        /// yields no queue.
        /// </summary>
        public async Task<int> Print(IList<(string caption, Scancode code)> labels)
        {
            var queue = await printer.GetQueue(true);
            if (queue == null)
                return 0;
            // Asks the printer for the page size in dots, with 80 by 40 mm as the wanted size. The
            // size that comes back, not the request, lays out every page.
            var size = printer.GetPageSizeDots(queue, new Size(Utils.WpfUnits.MmToDots(80), Utils.WpfUnits.MmToDots(40)), false);
            // A zero margin lets each label panel fill the whole page.
            printer.Print(new LabelPages(labels, encoder, size), queue, new Thickness(0), size);
            return labels.Count;
        }

        private class LabelPages : IPrintControlGenerator
        {
            private readonly IList<(string caption, Scancode code)> labels;
            private readonly IBarcode1DEncoder encoder;
            private readonly Size size;

            public LabelPages(IList<(string caption, Scancode code)> labels, IBarcode1DEncoder encoder, Size size)
            {
                this.labels = labels;
                this.encoder = encoder;
                this.size = size;
            }

            /// <summary>
            /// One page per list entry; copies are already separate entries.
            /// </summary>
            public int PageCount => labels.Count;

            /// <summary>
            /// pageNumber is used directly as the index into labels.
            /// </summary>
            public UIElement GetPage(int pageNumber)
            {
                var (caption, code) = labels[pageNumber];
                // The panel takes the page size, so the font sizes below scale with the label
                // height.
                var panel = new StackPanel { Width = size.Width, Height = size.Height, VerticalAlignment = VerticalAlignment.Center };
                // The barcode glyphs take 1/2.5 of the page height. For example, at 300 dots high
                // the barcode line is 120, the code text 30 and the caption about 33.
                panel.Children.Add(new TextBlock
                {
                    Text = encoder.EncodeWithStartAndStop(code),
                    FontFamily = new FontFamily(encoder.DisplayFont),
                    FontSize = size.Height / 2.5,
                    HorizontalAlignment = HorizontalAlignment.Center
                });
                panel.Children.Add(new TextBlock { Text = code.Value, FontSize = size.Height / 10, HorizontalAlignment = HorizontalAlignment.Center });
                // The caption line is left out when the caption is null or empty.
                if (!string.IsNullOrEmpty(caption))
                    panel.Children.Add(new TextBlock { Text = caption, FontSize = size.Height / 9, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center });
                return panel;
            }
        }
    }

    /// <summary>
    /// A tab of the barcode screen: its lists are loaded by LoadAsync, and PrintCommand prints
    /// Copies of each label the module makes from its inputs.
    /// </summary>
    public abstract class BarcodeModule : NavigationViewModelBase, IBarcodeModule
    {
        private readonly PlainBarcodeGenerator generator;

        protected BarcodeModule(string title, PlainBarcodeGenerator generator)
        {
            Title = title;
            this.generator = generator;
            // PrintCommand has no CanExecute check, so it stays enabled during a print.
            PrintCommand = new DelegateCommand(ExecutePrint);
            // Acts on the RegularPrinter inside this module's generator; later prints through that
            // generator use the chosen printer.
            ChoosePrinterCommand = new DelegateCommand(async () => await generator.Printer.ChoosePrinter());
        }

        public DelegateCommand PrintCommand { get; }
        public DelegateCommand ChoosePrinterCommand { get; }

        private int copies = 1;
        public int Copies { get => copies; set { copies = value; RaisePropertyChanged(); } }

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        /// <summary>
        /// By default there is nothing to load; modules with pick lists override this.
        /// </summary>
        public virtual Task LoadAsync() => Task.CompletedTask;

        /// <summary>The labels to print; an empty list with Message set when the inputs are wrong.</summary>
        protected abstract IEnumerable<(string caption, Scancode code)> MakeLabels();

        /// <summary>
        /// This is async void, so exceptions from MakeLabels (for example OverflowException from a
        /// worker tag) or from printing are caught and shown in Message.
        /// </summary>
        private async void ExecutePrint()
        {
            try
            {
                // Each label is repeated Math.Max(1, Copies) times in a row, so 0 or a negative
                // count prints one. For example, labels A and B with Copies 2 give A, A, B, B.
                var labels = MakeLabels().SelectMany(l => Enumerable.Repeat(l, Math.Max(1, Copies))).ToList();
                // An empty list means MakeLabels or Range rejected the input and already set
                // Message, so that message is left in place.
                if (labels.Count == 0)
                    return;
                Message = $"{await generator.Print(labels)} labels printed";
            }
            catch (Exception ex)
            {
                Message = ex.Message;
            }
        }

        /// <summary>Labels numbered From to To (both included), when both are set and in order.</summary>
        protected IEnumerable<int> Range()
        {
            // Rejects a negative From or a To below From. Otherwise the count is To - From + 1;
            // for example, From 5 and To 8 give 5, 6, 7, 8, and From equal to To gives one number.
            if (From < 0 || To < From) { Message = "Check the from and to numbers"; return Enumerable.Empty<int>(); }
            return Enumerable.Range(From, To - From + 1);
        }

        /// <summary>
        /// Both start at 1, so an untouched module prints a single label numbered 1.
        /// </summary>
        private int from = 1, to = 1;
        public int From { get => from; set { from = value; RaisePropertyChanged(); } }
        public int To { get => to; set { to = value; RaisePropertyChanged(); } }
    }

    /// <summary>Any text as a barcode.</summary>
    public class PlainBarcodeVM : BarcodeModule
    {
        public PlainBarcodeVM(PlainBarcodeGenerator generator) : base("Barcode", generator) { }

        public string Text { get; set; }
        public string Caption { get; set; }

        protected override IEnumerable<(string caption, Scancode code)> MakeLabels()
        {
            // Whitespace-only text is rejected; otherwise the text is trimmed before it becomes a
            // Code128B code.
            if (string.IsNullOrWhiteSpace(Text)) { Message = "Type the barcode text"; return []; }
            return [(Caption, new Scancode(BarcodeType.Code128B, Text.Trim()))];
        }
    }

    /// <summary>Box labels of a punnet type and quantity, numbered From to To.</summary>
    public class BoxLabelVM : BarcodeModule
    {
        private readonly IPunnetTypeQuery punnetQuery;

        /// <summary>
        /// This module builds its own generator around the given printer rather than taking a
        /// shared one.
        /// </summary>
        public BoxLabelVM(RegularPrinter printer, IPunnetTypeQuery punnetQuery, IAppConfig config) : base("Box labels", new PlainBarcodeGenerator(printer))
        {
            this.punnetQuery = punnetQuery;
        }

        public ObservableCollection<PunnetType> PunnetTypes { get; } = new ObservableCollection<PunnetType>();
        public PunnetType SelectedPunnetType { get; set; }
        public int Quantity { get; set; }

        /// <summary>
        /// Reload replaces the contents of PunnetTypes in place; SelectedPunnetType is not cleared.
        /// </summary>
        public override async Task LoadAsync() => Reload(PunnetTypes, await punnetQuery.GetAllAsync());

        protected override IEnumerable<(string caption, Scancode code)> MakeLabels()
        {
            if (SelectedPunnetType == null || Quantity <= 0) { Message = "Choose a punnet type and quantity"; return []; }
            // Each box gets its number n in both caption and tag. The tag packs the punnet type
            // id, quantity and n, with null where PunnetQRVM passes the packer's id; for example,
            // "x12 #3" is the third box of twelve.
            return Range().Select(n => ($"{SelectedPunnetType.Description} x{Quantity} #{n}",
                                        PunnetBoxTag.MakePunnetBoxTag(new PunnetBoxTag(SelectedPunnetType.PunnetTypeId, Quantity, n, null)))).ToList();
        }

        /// <summary>
        /// Clears and refills the same collection, so bindings to it keep working. The other
        /// modules reuse this helper.
        /// </summary>
        internal static void Reload<T>(ObservableCollection<T> list, IEnumerable<T> items)
        {
            list.Clear();
            foreach (var i in items) list.Add(i);
        }
    }

    /// <summary>A worker's tags, numbered From to To, for the employee with the given id.</summary>
    public class WorkerTagVM : BarcodeModule
    {
        private readonly SimpleLocalQuery<EmployeeSummary, int> employeeQuery;

        public WorkerTagVM(RegularPrinter printer, SimpleLocalQuery<EmployeeSummary, int> employeeQuery, IAppConfig config) : base("Worker tags", new PlainBarcodeGenerator(printer))
        {
            this.employeeQuery = employeeQuery;
        }

        public ObservableCollection<EmployeeSummary> Employees { get; } = new ObservableCollection<EmployeeSummary>();
        public EmployeeSummary SelectedEmployee { get; set; }

        /// <summary>
        /// Only active employees are listed, sorted by display name.
        /// </summary>
        public override async Task LoadAsync() => BoxLabelVM.Reload(Employees, (await employeeQuery.GetAllAsync()).Where(e => e.IsActive).OrderBy(e => e.DisplayName));

        protected override IEnumerable<(string caption, Scancode code)> MakeLabels()
        {
            if (SelectedEmployee == null) { Message = "Choose an employee"; return []; }
            // n becomes the tag sequence. MakeWorkerTagLabel throws OverflowException when the
            // employee id or n is outside its base-62 range, and ExecutePrint reports that.
            return Range().Select(n => (SelectedEmployee.DisplayName, WorkerTag.MakeWorkerTagLabel(SelectedEmployee.EmployeeId, n))).ToList();
        }
    }

    /// <summary>Punnet box tags of a punnet type and quantity for one packer, numbered From to To.</summary>
    public class PunnetQRVM : BarcodeModule
    {
        private readonly SimpleLocalQuery<EmployeeSummary, int> employeeQuery;
        private readonly IPunnetTypeQuery punnetQuery;

        public PunnetQRVM(RegularPrinter printer, SimpleLocalQuery<EmployeeSummary, int> employeeQuery, IPunnetTypeQuery punnetQuery, IAppConfig config)
            : base("Packer tags", new PlainBarcodeGenerator(printer))
        {
            this.employeeQuery = employeeQuery;
            this.punnetQuery = punnetQuery;
        }

        public ObservableCollection<EmployeeSummary> Employees { get; } = new ObservableCollection<EmployeeSummary>();
        public ObservableCollection<PunnetType> PunnetTypes { get; } = new ObservableCollection<PunnetType>();
        public EmployeeSummary SelectedEmployee { get; set; }
        public PunnetType SelectedPunnetType { get; set; }
        public int Quantity { get; set; }

        /// <summary>
        /// Loads employees first, then punnet types, one after the other.
        /// </summary>
        public override async Task LoadAsync()
        {
            BoxLabelVM.Reload(Employees, (await employeeQuery.GetAllAsync()).Where(e => e.IsActive).OrderBy(e => e.DisplayName));
            BoxLabelVM.Reload(PunnetTypes, await punnetQuery.GetAllAsync());
        }

        protected override IEnumerable<(string caption, Scancode code)> MakeLabels()
        {
            if (SelectedEmployee == null || SelectedPunnetType == null || Quantity <= 0) { Message = "Choose a packer, punnet type and quantity"; return []; }
            // Same tag as a box label, but with the packer's employee id in it; the caption has no
            // box number.
            return Range().Select(n => ($"{SelectedEmployee.DisplayName} {SelectedPunnetType.Description} x{Quantity}",
                                        PunnetBoxTag.MakePunnetBoxTag(new PunnetBoxTag(SelectedPunnetType.PunnetTypeId, Quantity, n, SelectedEmployee.EmployeeId)))).ToList();
        }
    }

    /// <summary>Quantity codes From to To, for inner or outer containers.</summary>
    public class ControlBarcodeVM : BarcodeModule
    {
        public ControlBarcodeVM(PlainBarcodeGenerator generator) : base("Quantities", generator) { }

        public QuantityType QuantityType { get; set; } = QuantityType.Outer;

        protected override IEnumerable<(string caption, Scancode code)> MakeLabels()
        {
            // Any choice other than Inner gives an outer quantity code.
            var type = QuantityType == QuantityType.Inner ? BarcodeType.InnerQuantity : BarcodeType.OuterQuantity;
            // The code value is just the number as text. For example, Outer with From 1 and To 3
            // gives captions "Outer 1" to "Outer 3".
            return Range().Select(n => ($"{QuantityType} {n}", new Scancode(type, n.ToString()))).ToList();
        }
    }

    /// <summary>One code per chosen cultivar.</summary>
    public class CultivarBarcodeVM : BarcodeModule
    {
        private readonly ICultivarQuery cultivarQuery;

        public CultivarBarcodeVM(PlainBarcodeGenerator generator, ICultivarQuery cultivarQuery) : base("Cultivars", generator)
        {
            this.cultivarQuery = cultivarQuery;
        }

        public ObservableCollection<Cultivar> Cultivars { get; } = new ObservableCollection<Cultivar>();
        public Cultivar SelectedCultivar { get; set; }

        /// <summary>
        /// Archived cultivars are hidden; a null Archived counts as not archived.
        /// </summary>
        public override async Task LoadAsync() => BoxLabelVM.Reload(Cultivars, (await cultivarQuery.GetAllAsync()).Where(c => c.Archived != true).OrderBy(c => c.Description));

        protected override IEnumerable<(string caption, Scancode code)> MakeLabels()
        {
            if (SelectedCultivar == null) { Message = "Choose a cultivar"; return []; }
            // The code carries the CultivarId as text.
            return [(SelectedCultivar.Description, new Scancode(BarcodeType.Cultivar, SelectedCultivar.CultivarId.ToString()))];
        }
    }

    /// <summary>One code per chosen field of the current season.</summary>
    public class FieldBarcodeVM : BarcodeModule
    {
        private readonly SimpleLocalQuery<FieldSummary, int> fieldQuery;

        public FieldBarcodeVM(PlainBarcodeGenerator generator, SimpleLocalQuery<FieldSummary, int> fieldQuery, ICultivarQuery cultivarQuery) : base("Fields", generator)
        {
            this.fieldQuery = fieldQuery;
        }

        public ObservableCollection<FieldSummary> Fields { get; } = new ObservableCollection<FieldSummary>();
        public FieldSummary SelectedField { get; set; }

        /// <summary>
        /// Fields are listed by field number.
        /// </summary>
        public override async Task LoadAsync() => BoxLabelVM.Reload(Fields, (await fieldQuery.GetAllAsync()).OrderBy(f => f.FieldNumber));

        protected override IEnumerable<(string caption, Scancode code)> MakeLabels()
        {
            if (SelectedField == null) { Message = "Choose a field"; return []; }
            // The caption joins the field's display name and cultivar name; the code carries only
            // the field number.
            return [($"{Field.GetDisplayName(SelectedField.Name, SelectedField.FieldNumber)} {SelectedField.CultivarName}",
                     new Scancode(BarcodeType.FieldNumber, SelectedField.FieldNumber.ToString()))];
        }
    }

    /// <summary>Row labels From to To of one field.</summary>
    public class RowBarcodeVM : BarcodeModule
    {
        private readonly SimpleLocalQuery<FieldSummary, int> fieldQuery;

        public RowBarcodeVM(RegularPrinter printer, SimpleLocalQuery<FieldSummary, int> fieldQuery) : base("Field rows", new PlainBarcodeGenerator(printer))
        {
            this.fieldQuery = fieldQuery;
        }

        public ObservableCollection<FieldSummary> Fields { get; } = new ObservableCollection<FieldSummary>();
        public FieldSummary SelectedField { get; set; }

        public override async Task LoadAsync() => BoxLabelVM.Reload(Fields, (await fieldQuery.GetAllAsync()).OrderBy(f => f.FieldNumber));

        protected override IEnumerable<(string caption, Scancode code)> MakeLabels()
        {
            if (SelectedField == null) { Message = "Choose a field"; return []; }
            // The display name is computed once, outside the per-row lambda.
            var name = Field.GetDisplayName(SelectedField.Name, SelectedField.FieldNumber);
            // Each row label combines the field number and row n.
            return Range().Select(n => ($"{name} row {n}", FieldRow.MakeRowLabel(SelectedField.FieldNumber, n))).ToList();
        }
    }

    /// <summary>Planting box labels, numbered From to To, of a cultivar from a runner grower.</summary>
    public class PlantingBoxVM : BarcodeModule
    {
        private readonly ICultivarQuery cultivarQuery;
        private readonly IRunnerGrowerQuery runnerGrowerQuery;

        public PlantingBoxVM(RegularPrinter printer, ICultivarQuery cultivarQuery, IRunnerGrowerQuery runnerGrowerQuery, FarmAppSettings farmApp)
            : base("Planting boxes", new PlainBarcodeGenerator(printer))
        {
            this.cultivarQuery = cultivarQuery;
            this.runnerGrowerQuery = runnerGrowerQuery;
        }

        public ObservableCollection<Cultivar> Cultivars { get; } = new ObservableCollection<Cultivar>();
        public ObservableCollection<RunnerGrower> RunnerGrowers { get; } = new ObservableCollection<RunnerGrower>();
        public Cultivar SelectedCultivar { get; set; }
        public RunnerGrower SelectedRunnerGrower { get; set; }
        public int PlantCount { get; set; }

        public override async Task LoadAsync()
        {
            BoxLabelVM.Reload(Cultivars, (await cultivarQuery.GetAllAsync()).Where(c => c.Archived != true).OrderBy(c => c.Description));
            BoxLabelVM.Reload(RunnerGrowers, await runnerGrowerQuery.GetAllAsync());
        }

        protected override IEnumerable<(string caption, Scancode code)> MakeLabels()
        {
            // Only PlantCount is required. A null cultivar or runner grower leaves the description
            // blank in the caption and passes null into the label.
            if (PlantCount <= 0) { Message = "Enter the plants per box"; return []; }
            return Range().Select(n => ($"{SelectedCultivar?.Description} {PlantCount} plants #{n}",
                                        PlantingBox.MakePlantingBoxLabel(PlantCount, n, SelectedCultivar?.CultivarId, SelectedRunnerGrower?.GrowerId2))).ToList();
        }
    }

    /// <summary>Picking tray numbers From to To, within the chosen tray type's range.</summary>
    public class PickingTrayBarcodeVM : BarcodeModule
    {
        private readonly SimpleLocalQuery<TrayDefinition, int> trayQuery;

        public PickingTrayBarcodeVM(RegularPrinter printer, SimpleLocalQuery<TrayDefinition, int> trayQuery, FarmAppSettings farmApp)
            : base("Picking trays", new PlainBarcodeGenerator(printer))
        {
            this.trayQuery = trayQuery;
        }

        public ObservableCollection<TrayDefinition> TrayDefinitions { get; } = new ObservableCollection<TrayDefinition>();
        public TrayDefinition SelectedTray { get; set; }

        /// <summary>
        /// Archived tray types are hidden.
        /// </summary>
        public override async Task LoadAsync() => BoxLabelVM.Reload(TrayDefinitions, (await trayQuery.GetAllAsync()).Where(t => !t.Archived));

        protected override IEnumerable<(string caption, Scancode code)> MakeLabels()
        {
            if (SelectedTray == null) { Message = "Choose a tray type"; return []; }
            // The requested span must lie inside the tray type's RangeStart to RangeEnd. For
            // example, a type numbered 100 to 199 rejects From 90; Range then still checks the
            // order of From and To.
            if (From < SelectedTray.RangeStart || To > SelectedTray.RangeEnd) { Message = $"{SelectedTray.Description} trays are {SelectedTray.RangeStart} to {SelectedTray.RangeEnd}"; return []; }
            return Range().Select(n => ($"{SelectedTray.Description} {n}", new Scancode(BarcodeType.Tray, n.ToString()))).ToList();
        }
    }

    /// <summary>Container quantity codes (a tray type, how it is paid, and a count From to To).</summary>
    public class ContainerQuantityVM : BarcodeModule
    {
        private readonly SimpleLocalQuery<TrayDefinition, int> trayQuery;

        public ContainerQuantityVM(RegularPrinter printer, IPunnetTypeQuery punnetQuery, SimpleLocalQuery<TrayDefinition, int> trayQuery)
            : base("Container quantities", new PlainBarcodeGenerator(printer))
        {
            this.trayQuery = trayQuery;
        }

        public ObservableCollection<TrayDefinition> TrayDefinitions { get; } = new ObservableCollection<TrayDefinition>();
        public TrayDefinition SelectedTray { get; set; }
        public QuantityType QuantityType { get; set; } = QuantityType.Outer;

        public override async Task LoadAsync() => BoxLabelVM.Reload(TrayDefinitions, (await trayQuery.GetAllAsync()).Where(t => !t.Archived));

        protected override IEnumerable<(string caption, Scancode code)> MakeLabels()
        {
            if (SelectedTray == null) { Message = "Choose a container type"; return []; }
            // Inner maps to paying by inner containers, anything else to outer containers.
            var payBy = QuantityType == QuantityType.Inner ? Yummy.Performance.PayBy.InnerContainers : Yummy.Performance.PayBy.OuterContainers;
            // Each label packs the tray type id, the pay basis and the count n.
            return Range().Select(n => ($"{SelectedTray.Description} x{n}", ContainerQuantity.MakeContainerQuantityLabel(SelectedTray.Id, payBy, n))).ToList();
        }
    }

    /// <summary>
    /// The barcode screen: one tab per module; a module's lists load when its tab is chosen.
    /// </summary>
    public class BarcodeViewModel : NavigationViewModelBase
    {
        /// <summary>
        /// The current item of this view is the chosen tab.
        /// </summary>
        public BarcodeViewModel(List<IBarcodeModule> modules)
        {
            Title = "Barcodes";
            Modules = new System.Windows.Data.ListCollectionView(modules);
            // Every tab change reloads the newly chosen module, so its lists are re-read each time
            // it is shown.
            Modules.CurrentChanged += async (s, e) => await load();
        }

        public System.Windows.Data.ListCollectionView Modules { get; }

        /// <summary>
        /// This is async void; load catches its own errors, so nothing escapes here.
        /// </summary>
        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            await load();
        }

        private async Task load()
        {
            try
            {
                if (Modules.CurrentItem is IBarcodeModule module)
                    await module.LoadAsync();
            }
            catch (Exception ex)
            {
                // The error is shown only when the module derives from BarcodeModule; any other
                // IBarcodeModule gets no message.
                if (Modules.CurrentItem is BarcodeModule m) m.Message = ex.Message;
            }
        }
    }
}
