/*
 * Builds a sale's con note through SalesReporter and sends it to the printer set under
 * "SalePrinter". Every outcome, including an exception, comes back as a ResultMessage rather than
 * being thrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Yummy.App;
using Yummy.Logging;
using Yummy.Sales;
using Yummy.Types;
using Yummy.WpfShell.Reports.Sales;

namespace ZensaRix.Printing
{
    /// <summary>
    /// Prints a sale's delivery note (the con note document 008 makes) on the printer chosen
    /// under the "SalePrinter" key.
    /// </summary>
    public class SaleNoteLocalGenerator
    {
        private readonly IAppConfig config;
        private readonly ILoggerFacade logger;

        public SaleNoteLocalGenerator(IAppConfig config, ILoggerFacade logger)
        {
            this.config = config;
            this.logger = logger;
        }

        public async Task<ResultMessage> PrintAsync(SaleDisplayViewModel sale)
        {
            try
            {
                // A null result means the note could not be built, so it fails before any printer
                // is touched.
                var flow = await SalesReporter.ProduceConNoteXaml(sale, logger);
                if (flow == null) return ResultMessage.Fail("The delivery note could not be made");
                // A new RegularPrinter is made on each call, and the uniform Thickness puts a
                // 40-unit margin on all four sides. A false return is reported as no printer
                // chosen.
                var printed = await new RegularPrinter("SalePrinter", config, logger).Print(flow, new Thickness(40), false);
                return printed ? ResultMessage.Succeed("Printed") : ResultMessage.Fail("No printer chosen");
            }
            catch (Exception ex)
            {
                // Only the exception's message reaches the caller.
                return ResultMessage.Fail("Printing failed: " + ex.Message);
            }
        }
    }
}
