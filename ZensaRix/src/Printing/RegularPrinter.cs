using System;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Yummy.App;
using Yummy.Logging;

namespace ZensaRix.Printing
{
    /// <summary>
    /// A printer chosen once and remembered in the local config under its key (e.g. "IDCardPrinter"),
    /// printing WPF documents, visuals and paged controls to it.
    /// </summary>
    public class RegularPrinter
    {
        private readonly string printerKey;
        private readonly IAppConfig config;
        private readonly ILoggerFacade logger;

        public RegularPrinter(string printerKey, IAppConfig config, ILoggerFacade logger)
        {
            this.printerKey = printerKey;
            this.config = config;
            this.logger = logger;
        }

        /// <summary>
        /// Shows the print dialog and remembers the chosen printer. False when cancelled.
        /// </summary>
        public Task<bool> ChoosePrinter()
        {
            var dialog = new PrintDialog();
            var saved = findQueue(config.Get(printerKey));
            if (saved != null)
                dialog.PrintQueue = saved;
            if (dialog.ShowDialog() != true)
                return Task.FromResult(false);
            config.Set(printerKey, dialog.PrintQueue.FullName);
            config.Save();
            logger?.LogInfo("printer {0} set to {1}", printerKey, dialog.PrintQueue.FullName);
            return Task.FromResult(true);
        }

        /// <summary>
        /// The remembered printer when useSaved and it still exists; otherwise the user chooses one.
        /// Null when nothing is chosen.
        /// </summary>
        public async Task<PrintQueue> GetQueue(bool useSaved)
        {
            var queue = useSaved ? findQueue(config.Get(printerKey)) : null;
            if (queue == null && await ChoosePrinter())
                queue = findQueue(config.Get(printerKey));
            return queue;
        }

        /// <summary>
        /// The printer's default page size in WPF units (1/96 inch), or fallback when it has none.
        /// </summary>
        public Size GetPageSizeDots(PrintQueue queue, Size fallback, bool landscape)
        {
            var media = queue?.UserPrintTicket?.PageMediaSize ?? queue?.DefaultPrintTicket?.PageMediaSize;
            var size = media?.Width is double w && media.Height is double h ? new Size(w, h) : fallback;
            return landscape ? new Size(size.Height, size.Width) : size;
        }

        /// <summary>
        /// Prints every page of the generator, each laid out on a page of the given size inside the
        /// margin.
        /// </summary>
        public void Print(IPrintControlGenerator pages, PrintQueue queue, Thickness margin, Size size)
        {
            if (queue == null)
                return;
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = size;
            for (int i = 0; i < pages.PageCount; i++)
            {
                var page = new FixedPage { Width = size.Width, Height = size.Height };
                var element = pages.GetPage(i);
                FixedPage.SetLeft(element, margin.Left);
                FixedPage.SetTop(element, margin.Top);
                page.Children.Add(element);
                page.Measure(size);
                page.Arrange(new Rect(size));
                page.UpdateLayout();
                var content = new PageContent();
                ((System.Windows.Markup.IAddChild)content).AddChild(page);
                document.Pages.Add(content);
            }
            PrintQueue.CreateXpsDocumentWriter(queue).Write(document);
        }

        /// <summary>
        /// Prints a flow document on the remembered printer, paginated to its page size.
        /// </summary>
        public async Task<bool> Print(FlowDocument flow, Thickness margin, bool landscape)
        {
            var queue = await GetQueue(true);
            if (queue == null)
                return false;
            var size = GetPageSizeDots(queue, new Size(793.7, 1122.5), landscape);
            flow.PageWidth = size.Width;
            flow.PageHeight = size.Height;
            flow.PagePadding = margin;
            flow.ColumnWidth = double.PositiveInfinity;
            PrintQueue.CreateXpsDocumentWriter(queue).Write(((IDocumentPaginatorSource)flow).DocumentPaginator);
            return true;
        }

        /// <summary>
        /// Prints one visual, scaled down to fit the page inside the margin.
        /// </summary>
        public async Task<bool> Print(Visual visual, Thickness margin, bool landscape)
        {
            var queue = await GetQueue(true);
            if (queue == null)
                return false;
            var size = GetPageSizeDots(queue, new Size(793.7, 1122.5), landscape);
            if (visual is FrameworkElement element)
            {
                var area = new Size(size.Width - margin.Left - margin.Right, size.Height - margin.Top - margin.Bottom);
                element.Measure(area);
                element.Arrange(new Rect(new Point(margin.Left, margin.Top), area));
                element.UpdateLayout();
            }
            PrintQueue.CreateXpsDocumentWriter(queue).Write(visual);
            return true;
        }

        private static PrintQueue findQueue(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            var server = new LocalPrintServer();
            return server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                         .FirstOrDefault(q => q.FullName == name);
        }
    }
}
