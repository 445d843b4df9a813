using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Reporter
{
    //Intrerface for application report.
    public interface ITalredexReport
    {
        /// <summary>
        /// Format keys a report may list in Formats and accept as the format argument of RunReport.
        /// </summary>
        public const string ReportTypeWpf = "wpf";

        public const string ReportTypeMd = "md";
        public const string ReportTypePdf = "pdf";
        public const string ReportTypeCsv = "csv";
        public const string ReportTypeHtml = "html";


        string ReportName { get; }

        /// <summary>
        /// Holds the subset of the ReportType constants this report can produce.
        /// </summary>
        string[] Formats { get; }

        /// <summary>
        /// Get a stream from report parameter. 
        /// </summary>
        /// <returns>return null or error message if error, in success case return a report stream</returns>
        public Task<ResultMessage<Stream>> RunReport(IDictionary<string, object> data, string format);

    }
}
