/*
 * Renders a pallet label from an XML template embedded in the assembly into an in-memory document.
 * ProducePalletLabelXaml builds its own reporting service and fills a dictionary with the current
 * time and the pallet's fields via ToDic. Trays go in as dynamic objects. It returns the rewound
 * output stream, which the caller reads and disposes.
 */
using Dorrafen.Report;
using Dorrafen.Report.ReportTypes;
using System.Dynamic;
using Yummy.Packing;

namespace Yummy.Reporter;

public class ShedPalletReporter
{
   public const string REPORTNAME_PalletLabelWpf = "PalletLabelWpf";

   protected string outfolder;
   protected readonly IReportingService reportingService;
   protected readonly Logging.ILoggerFacade logger;

   public ShedPalletReporter(string outputFolder, IReportingService reportingService, Logging.ILoggerFacade logger)
   {
      this.outfolder = outputFolder;
      this.reportingService = reportingService;
      this.logger = logger;
   }

   public static async Task<IReportingService> CreateService()
   {
      var labelInfos = new List<ReportInfo>
         {
             new ReportInfo.Builder()
             .NoScriptXml(REPORTNAME_PalletLabelWpf)
             .TemplateFileName("Yummy.Reporter.Shed.pallet_label.xml")
             .Build()
         };
      return await ReportingService.CreateAssemblyEmbedded(
                [new XmlReportType(), new CsvReportType(), new TextReportType()],
                System.Reflection.Assembly.GetExecutingAssembly(),
                labelInfos);
   }

   /// <summary>
   /// A new reporting service is created on every call; the second output stream is filled but
   /// never returned.
   /// </summary>
   public static async Task<Stream> ProducePalletLabelXaml(PalletDisplayViewModel palletVM, Logging.ILoggerFacade logger)
   {
      var reportingService = await CreateService();
      var dic = new Dictionary<string, object>();
      // Uses local time, formatted to the minute.
      dic["now"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
      ToDic(palletVM, dic);
      var outputStreamWpfFlowDocXaml = new MemoryStream();
      var outputStreamWpfScript = new MemoryStream();
      await reportingService.GenerateReportAsync(REPORTNAME_PalletLabelWpf, dic, outputStreamWpfFlowDocXaml, outputStreamWpfScript,false);
      // Rewinding lets the caller read the label from its first byte.
      outputStreamWpfFlowDocXaml.Position = 0;
      return outputStreamWpfFlowDocXaml;
   }


   private static void ToDic(PalletDisplayViewModel pallet, Dictionary<string, object> dic)
   {
      dic["DisplayNumber"] = pallet.DisplayNumber;
      dic["ShortCode"] = pallet.GrowerShortCode;
      dic["TrayCount"] = pallet.TrayCount;
      dic["DateString"] = pallet.PackedAt.ToString("dd/MM/yyyy HH:mm");
      // Day of year only, with no year, e.g. packed on 3 February gives 034.
      dic["JulianDate"] = pallet.PackedAt.Date.ToJulianDDD();
      // Each tray becomes its own ExpandoObject carrying its display values, and the array keeps
      // the pallet's tray order.
      var trayGroups = pallet.Trays.Select(a => ToDic(a)).ToArray();
      dic["Trays"] = trayGroups;
   }

   private static ExpandoObject ToDic(PalletTrayViewModel tray)
   {
      dynamic trayEx = new ExpandoObject();
      trayEx.TrayCount = tray.TrayCount;
      trayEx.SizeAndGrade = tray.SizeAndGradeText;
      trayEx.Size = tray.Size;
      trayEx.Grade = tray.Grade;
      trayEx.TrayType = tray.TrayTypeDisplay;
      trayEx.Variety = tray.CultivarDescription;
      return trayEx;
   }
}

public static class JulianDateExtension
{
   public static double ToJulianDate(this DateTime date)
   {
      // Adds a fixed offset to the OLE Automation date, so the time of day carries into the
      // fractional part.
      return date.ToOADate() + 2415018.5;
   }
   public static string ToJulianYYDDD(this DateTime date)
   {
      // Two-digit year followed by the zero-padded day of year, e.g. 1 February 2024 gives 24032.
      return $"{date:yy}{date.DayOfYear:D3}";
   }
   public static string ToJulianDDD(this DateTime date)
   {
      return $"{date.DayOfYear:D3}";
   }
}
