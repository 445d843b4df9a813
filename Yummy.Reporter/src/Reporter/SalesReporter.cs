/*
 * Produces CSV sales reports through a reporting service whose templates are looked up in the
 * executing assembly. Create first awaits CreateService, then keeps the service together with an
 * output folder and logger. Both SalesListCsv overloads pass a data dictionary to the same named
 * report, write the result to a file in that folder and return its path, or null when there are no
 * records. The Sale overload builds the rows itself: a header from getSaleOneLineHeader, then one
 * getSaleOneLineRow per sale. Both are driven by the same charge and punnet arrays, so the columns
 * line up.
 */
using Dorrafen.Report;
using Dorrafen.Report.Ibex;
using Dorrafen.Report.ReportTypes;
using Yummy.List;
using Yummy.Sales;

namespace Yummy.Reporter;

public class SalesReporter
{
   /// <summary>
   /// Report name registered in CreateService and used by both SalesListCsv overloads to select the
   /// CSV template.
   /// </summary>
   private const string REPORTNAME_SalesListCsv = "SalesListCsv";
   protected string outfolder;
   protected readonly IReportingService reportingService;
   protected readonly Logging.ILoggerFacade logger;

   public SalesReporter(string outputFolder, IReportingService reportingService, Logging.ILoggerFacade logger)
   {
      this.outfolder = outputFolder;
      this.reportingService = reportingService;
      this.logger = logger;
   }

   /// <summary>
   /// Registers the Ibex FO and CSV report types against the executing assembly; only the CSV sales
   /// list report is described by a ReportInfo.
   /// </summary>
   public static async Task<IReportingService> CreateService()
   {
      var foRpt = new IbexFoReportType();
      var csvRpt = new CsvReportType();
      var csvRptInfos = new List<ReportInfo>
         {
             new ReportInfo(REPORTNAME_SalesListCsv, csvRpt.Name, "PassThrough")
         };
      return await ReportingService.CreateAssemblyEmbedded(new IReportType[] { foRpt, csvRpt }, System.Reflection.Assembly.GetExecutingAssembly(), csvRptInfos);
   }

   /// <summary>
   /// Each reporter built here gets its own freshly created reporting service.
   /// </summary>
   public static async Task<SalesReporter> Create(string outputFolder, Logging.ILoggerFacade logger)
   {
      var reportingService = await CreateService();
      return new SalesReporter(outputFolder, reportingService, logger);
   }

   public async Task<string?> SalesListCsv(IEnumerable<Sale> records, IEnumerable<PunnetType> punnetTypes, IEnumerable<SaleChargeType> chargeTypes)
   {
      if (records == null || records.Count() == 0) return null; //don't bother reporting anything.
      var dic = new Dictionary<string, object>();
      var rows = new List<List<object>>();
      // Only punnet types and charge types that occur in these sales become columns, so a charge
      // type no sale uses gets no column.
      var trayIds = records.SelectMany(s => s.Pallets.SelectMany(p => p.Trays)).Select(i => i.PunnetTypeId).Distinct().ToArray();
      var chargeIds = records.SelectMany(s => s.Charges.Select(c => c.ChargeTypeId)).Distinct().ToArray();
      // Punnet columns sort by payslip description and charge columns by Id; the header and every
      // row reuse these arrays, keeping each cell under its heading.
      var activePunnets = punnetTypes.Where(p => trayIds.Contains(p.PunnetTypeId)).OrderBy(p => p.PayslipDesc).ToArray();
      var activeCharges = chargeTypes.Where(c => chargeIds.Contains(c.Id)).OrderBy(c => c.Id).ToArray();

      rows.Add(getSaleOneLineHeader([.. activeCharges.Select(a => a.Description)], [.. activePunnets.Select(a => a.PayslipDesc)]));
      var saleRows = records.Select(a => getSaleOneLineRow(a, activeCharges, activePunnets));
      rows.AddRange(saleRows);

      dic["rows"] = rows;
      var outputFilePath = FileTool.PrepareOutputFilePath("Sales list.csv", this.outfolder);
      // FileMode.Create replaces any existing file of that name, and the stream is closed only
      // after the awaited report has been written.
      using (FileStream reportfileout = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
         await this.reportingService.GenerateReportAsync(REPORTNAME_SalesListCsv, dic, reportfileout);
      return outputFilePath;
   }

   public async Task<string?> SalesListCsv(IEnumerable<SaleDisplayViewModel> records)
   {
      if (records == null || records.Count() == 0) return null; //don't bother reporting anything.
      IDictionary<string, object> dic = records.ToTemplatedCsvData();
      // The file name carries the DisplayNumber of the first record only.
      var outputFilePath = FileTool.PrepareOutputFilePath("Sales list " + records.First().DisplayNumber + ".csv", this.outfolder);
      using (FileStream reportfileout = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
         await this.reportingService.GenerateReportAsync(REPORTNAME_SalesListCsv, dic, reportfileout);
      return outputFilePath;
   }

   private static List<object> getSaleOneLineHeader(string[] chargeTypes, string[] trayTypes)
   {
      var saleInfos = new List<object>()
      {
         "Sale Id",
         "Date",
         "Purchase Order",
         "Customer",
         "Gross",
         "Net",
         "Paid",
         "Owing",
         "Pallets",
         "Trays",
         "Priced"
      };
      saleInfos.AddRange(chargeTypes);
      saleInfos.AddRange(trayTypes);
      return saleInfos;
   }

   private static List<object> getSaleOneLineRow(Sale sale, IEnumerable<SaleChargeType> activeCharges, IEnumerable<PunnetType> activePunnets)
   {
      var result = new List<object>();
      result.Add(sale.GrowerSaleId);
      result.Add(sale.SaleDate.Date);
      result.Add(sale.PurchaseOrder);
      // Falls back to the customer name only when the delivery name is null.
      result.Add(sale.DeliveryCustomerName ?? sale.CustomerName);
      result.Add(sale.SalesGross);
      result.Add(sale.SalesNet);
      result.Add(sale.AmountPaid);
      result.Add(sale.AmountOwing);
      result.Add(sale.PalletCount);
      result.Add(sale.TrayCount);
      // A blank cell means fully priced; any unpriced tray marks the sale No.
      result.Add(sale.UnpricedTrays > 0 ? "No" : "");
      foreach (var ch in activeCharges)
      {
         // Sums every charge of this type, e.g. amounts 10 and 5 give 15; a sale without one gets
         // 0, so each row keeps the header's column count.
         var amount = sale.Charges.Where(a => a.ChargeTypeId == ch.Id).Sum(a => a.Amount);
         result.Add(amount);
      }
      foreach (var pun in activePunnets)
      {
         // Total trays of this punnet type across all pallets of the sale.
         decimal amount = sale.Pallets.SelectMany(a => a.Trays).Where(a => a.PunnetTypeId == pun.PunnetTypeId).Sum(a => a.TrayCount);
         result.Add(amount);
      }
      return result;
   }
}
