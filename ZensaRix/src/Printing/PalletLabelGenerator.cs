using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using Yummy.App;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Reporter;

namespace ZensaRix.Printing
{
    /// <summary>
    /// Prints a pallet's label (the label document 007 makes) on the printer chosen under the
    /// "PalletLabelPrinter" key.
    /// </summary>
    public static class PalletLabelGenerator
    {
        public static async Task PrintAsync(PalletDisplayViewModel pallet, IAppConfig config, ILoggerFacade logger)
        {
            using var xaml = await ShedPalletReporter.ProducePalletLabelXaml(pallet, logger);
            if (XamlReader.Load(xaml) is FlowDocument flow)
                await new RegularPrinter("PalletLabelPrinter", config, logger).Print(flow, new Thickness(10), false);
        }
    }
}
