using Dorrafen.Report.ReportTypes;

namespace Dorrafen.Report.Wpf;

/// <summary>
/// WPF FlowDocument XAML made from a template, which callers load with XamlReader.
/// </summary>
public class WpfXamlReportType : XmlReportType
{
    public override string Name => "wpfxaml";
}
