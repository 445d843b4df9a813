using Yummy.Reporter;

namespace Dorrafen.Report.Wpf;

public static class WpfReportingService
{
    /// <summary>
    /// A path in outputFolder (and subfolder) for a file that does not exist yet; the same job as
    /// FileTool.PrepareOutputFilePath, which does it.
    /// </summary>
    public static string PrepareOutputFilePath(string preferredFilename, string outputFolder, string? subfolder = null)
        => FileTool.PrepareOutputFilePath(preferredFilename, outputFolder, subfolder);
}
