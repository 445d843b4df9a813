/*
 * Turns tray label view models into a WPF FlowDocument by filling one of two embedded XAML
 * templates; which one is used depends on which public producer is called. A new reporting service
 * is created for each document, and the rendered XAML is parsed back with XamlReader.
 */
using Dorrafen.Report;
using Dorrafen.Report.Wpf;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Reporter;
using System.Reflection;
using System.Xml;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Yummy.WpfShell.Reports.Packing
{
    public class PackingTrayLabelMaker
    {
        public const string REPORTNAME_PackingTrayLabelWpf = "PackingTrayLabelWpf";
        public const string REPORTNAME_PackingTrayLabelWpfFont3of9 = "PackingTrayLabelWpfFont3of9";

/// <summary>
/// Registers both templates under a single WpfXamlReportType; each call builds a new service.
/// </summary>
public static async Task<IReportingService> CreateService()
        {
            var wpfXamlReport = new WpfXamlReportType();
            var wpfXamlReports = new List<IReportType> { wpfXamlReport };
            var reportInfos = new List<ReportInfo>();

            var reportInfo = new ReportInfo(REPORTNAME_PackingTrayLabelWpf, wpfXamlReport.Name, "PassThrough");
            reportInfo.TemplateFileName = "Yummy.WpfShell.Reports.Packing.tray_label.xml";
            reportInfos.Add(reportInfo);

            var reportFontInfo = new ReportInfo(REPORTNAME_PackingTrayLabelWpfFont3of9, wpfXamlReport.Name, "PassThrough");
            reportFontInfo.TemplateFileName = "Yummy.WpfShell.Reports.Packing.tray_label_font.xml";
            reportInfos.Add(reportFontInfo);

            return await ReportingService.CreateAssemblyEmbedded(wpfXamlReports,
                Assembly.GetExecutingAssembly(),
                reportInfos
                );
        }

        public static Task<FlowDocument> ProduceTrayLabelsFlowWithFont(IEnumerable<TrayLabelViewModel> labels, IReportType xamlReportType, ILoggerFacade logger)
        {
            return ProduceTrayLabelsFlow(labels, logger, REPORTNAME_PackingTrayLabelWpfFont3of9);
        }

        public static Task<FlowDocument> ProduceTrayLabelsFlowWithVector(IEnumerable<TrayLabelViewModel> labels, IReportType xamlReportType, ILoggerFacade logger)
        {
            return ProduceTrayLabelsFlow(labels, logger, REPORTNAME_PackingTrayLabelWpf);
        }//ProduceTrayLabelsFlowWithVector

        /// <summary>
        /// Returns null for an empty label list before any service is created. Each label becomes a
        /// dictionary through DicTool.ToDic, and the array goes to the template as "labels", with
        /// the local time as "now".
        /// </summary>
        private static async Task<FlowDocument> ProduceTrayLabelsFlow(IEnumerable<TrayLabelViewModel> labels, ILoggerFacade logger, string reportName)
        {
            if (labels.Count() == 0)
                return null;

            var reportingService = await CreateService();

            var parameters = new Dictionary<string, object>();            

            var oLabels = labels.Select(l => (IDictionary<string, object>)DicTool.ToDic(l)).ToArray();

            parameters["now"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            parameters["labels"] = oLabels;


            var flowXaml = new MemoryStream();
            var stdout = new MemoryStream();

            await reportingService.GenerateReportAsync(reportName, parameters, flowXaml, stdout, createFile: false);


            // The memory stream is rewound so the XmlReader parses the rendered XAML from its
            // start.
            flowXaml.Position = 0;
            var xReader = XmlReader.Create(flowXaml, new XmlReaderSettings());
            var document = new FlowDocument();
            document.Blocks.Add(new Paragraph(new Run("Whoops...")));

            try
            {
                document = XamlReader.Load(xReader) as FlowDocument;
                // Clears any page break before the first block, so printing does not begin with a
                // page break.
                document.Blocks.FirstBlock.BreakPageBefore = false;
            }
            catch (Exception e)
            {
                throw e;
            }
            return document;
        }//ProduceTrayLabelsFlow
    }//PackingTrayLabelMaker


}//ns
