/*
 * Turns a sale view model into a printable consignment-note FlowDocument. ProduceConNoteXaml
 * builds a reporting service with an embedded connote.xml template, then flattens the sale into a
 * string-keyed dictionary through the ToDic overloads. It renders that dictionary into a XAML
 * stream and parses the stream back into a FlowDocument. Sale items and pallets become arrays of
 * ExpandoObject, and each pallet carries its own nested array of trays.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml;
using Dorrafen.Report;
using Dorrafen.Report.Wpf;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Sales;

namespace Yummy.WpfShell.Reports.Sales
{
    public class SalesReporter
    {
        public const string REPORTNAME_ConNoteWpf = "ConNoteWpf";

        /// <summary>
        /// The service is rebuilt on every call, so each report re-reads the template from the
        /// executing assembly's embedded resources.
        /// </summary>
        public static async Task<IReportingService> CreateService()
        {
            var wpfXamlType = new WpfXamlReportType();
            var reportInfos = new List<ReportInfo>();
            // The resource name is the assembly name plus the folder path, so moving or renaming
            // connote.xml requires changing this string.
            reportInfos.Add(new ReportInfo(REPORTNAME_ConNoteWpf, wpfXamlType.Name, "PassThrough", null)
            {
                TemplateFileName = $"{typeof(SalesReporter).Assembly.GetName().Name}.Reports.Sales.connote.xml"
            });
            return await ReportingService.CreateAssemblyEmbedded(
                new[] { wpfXamlType },
                Assembly.GetExecutingAssembly(),
                reportInfos);
        }

        public static async Task<FlowDocument> ProduceConNoteXaml(SaleDisplayViewModel saleVM, ILoggerFacade logger)
        {
            var service = await CreateService();



            var saleDic = new Dictionary<string,object>();
            // The "now" key holds the local time as text when the report is produced; the ToDic
            // overload below fills in every other top-level key.
            saleDic["now"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");

            ToDic(saleVM, saleDic);

            var flowXaml = new MemoryStream();
            var stdout = new MemoryStream();

            // The rendered XAML goes into flowXaml and any side output into stdout. Both are
            // in-memory streams that are read back afterwards.
            await service.GenerateReportAsync(REPORTNAME_ConNoteWpf, saleDic, flowXaml, stdout);

            // Rewinding is needed because the report generator leaves the position at the end, and
            // XmlReader reads from the current position.
            flowXaml.Position = 0;

            var bytes = flowXaml.ToArray();
            var content = Encoding.UTF8.GetString(bytes);

            stdout.Position = 0;
            var stdoutContent = new StreamReader(stdout).ReadToEnd();

            var xmlReader = XmlReader.Create(flowXaml, new XmlReaderSettings());
            var document = new FlowDocument();
            document.Blocks.Add(new Paragraph(new Run("Hello")));
            try
            {
                // If the template's root element is not a FlowDocument, the `as` cast makes the
                // returned value null.
                document = XamlReader.Load(xmlReader) as FlowDocument;
            }
            catch(Exception ex)
            {
                throw;
            }
            return document;
        }

        static void ToDic(SaleDisplayViewModel sale, Dictionary<string, object> dic)
        {
            dic["GrowerCode"] = sale.GrowerCode;
            dic["GrowerShortCode"] = sale.GrowerShortCode;
            dic["GrowerName"] = sale.GrowerName;
            dic["AddrStreet"] = sale.AddrStreet;
            dic["AddrSuburb"] = sale.AddrSuburb;
            dic["AddrState"] = sale.AddrState;
            dic["AddrPostcode"] = sale.AddrPostcode;
            dic["GrowerABN"] = sale.GrowerABN;
            dic["GrowerPhone"] = sale.GrowerPhone;

            dic["AccountName"] = sale.AccountName;
            dic["AccountBank"] = sale.AccountBank;
            dic["AccountBSB"] = sale.AccountBSB;
            dic["AccountNumber"] = sale.AccountNumber;

            dic["CustomerName"] = sale.CustomerName;
            dic["CustomerStreet"] = sale.CustomerStreet;
            dic["CustomerSuburb"] = sale.CustomerSuburb;
            dic["CustomerState"] = sale.CustomerState;
            dic["CustomerPostcode"] = sale.CustomerPostcode;

            dic["DeliveryName"] = sale.DeliveryName;
            dic["DeliveryStreet"] = sale.DeliveryStreet;
            dic["DeliverySuburb"] = sale.DeliverySuburb;
            dic["DeliveryState"] = sale.DeliveryState;
            dic["DeliveryPostcode"] = sale.DeliveryPostcode;

            dic["Creator"] = sale.Creator;
            dic["DisplayNumber"] = sale.DisplayNumber;
            // The date uses a fixed day/month/year pattern, but '/' in a .NET custom format is
            // replaced by the current culture's date separator.
            dic["SaleDate"] = sale.SaleDate.ToString("dd/MM/yyyy");
            dic["DeliveryDate"] = sale.DeliveryDate.ToString("dd/MM/yyyy");


            // The overload that takes TrayPricing is the one chosen here, so each sale item
            // becomes one ExpandoObject line.
            var dicLines = sale.SaleItems.Select(a => ToDic(a)).ToArray();
            dic["SaleItems"] = dicLines;

            var dicPallets = sale.Pallets.Select(a => ToDic(a)).ToArray();
            dic["Pallets"] = dicPallets;

            // The counts come straight from the view model's own totals rather than being summed
            // from the arrays above.
            dic["PalletCount"] = sale.PalletCount;
            dic["TrayCount"] = sale.TrayCount;
            dic["Comments"] = sale.Comments;
            dic["PurchaseOrder"] = sale.PurchaseOrder;

        }

        static ExpandoObject ToDic(TrayPricing line)
        {
            // The price is shown with the fewest decimals (2, 3 or 4) that still keep its 4-place
            // value. For example, 3.14159 rounds to 3.1416 and 3.142, which differ, so 3.1416 is
            // used. For 2.5, all three roundings are equal, so the 2-place value is used. A null
            // price counts as 0 here.
            var dp4m = Math.Round(line.TrayPrice ?? 0, 4, MidpointRounding.AwayFromZero);
            var dp3m = Math.Round(line.TrayPrice ?? 0, 3, MidpointRounding.AwayFromZero);
            var dp2m = Math.Round(line.TrayPrice ?? 0, 2, MidpointRounding.AwayFromZero);
            var linepp = dp4m != dp3m ? dp4m :
                dp3m != dp2m ? dp3m :
                dp2m;

            dynamic d = new ExpandoObject();
            d.TrayCount = line.TrayCount;
            // Sale lines and pallet trays expose the same member names; sale lines have no punnet
            // count, so it is blank.
            d.PunnetCount = "";
            d.Grade = line.Grade;
            d.Size = line.Size;
            d.PunnetType = line.TrayType;
            d.Variety = line.Cultivar;
            d.TrayPrice = line.TrayPrice.HasValue ? linepp.ToString() : "";
            // A zero total prints as blank. Otherwise N2 gives two decimals with culture-dependent
            // group separators, for example 1,234.50.
            d.LineTotal = (line.LineTotal == 0) ? "" : line.LineTotal.ToString("N2");
            return d;
        }

        static ExpandoObject ToDic(PalletDisplayViewModel pallet)
        {
            dynamic d = new ExpandoObject();
            d.DisplayNumber = pallet.DisplayNumber;
            d.TrayCount = pallet.TrayCount;
            // Each pallet holds its own array of tray objects, made by the PalletTrayViewModel
            // overload.
            d.Trays = pallet.Trays.Select(a => ToDic(a)).ToArray();
            return d;
        }

        static ExpandoObject ToDic(PalletTrayViewModel tray)
        {
            dynamic d = new ExpandoObject();
            d.TrayCount = tray.TrayCount;
            d.PunnetCount = tray.InnerCount;
            d.Grade = tray.Grade;
            d.Size = tray.Size;
            // Punnet type and variety come from the description properties, not from codes.
            d.PunnetType = tray.PunnetTypeDescription;
            d.Variety = tray.CultivarDescription;
            return d;

        }
    }
}
