// Stand-in for the Ibex XSL-FO renderer (ibex4.FODocument), which is not served: it hands the XSL-FO to
// Apache FOP (Debian package fop, run as `fop -c fop.xconf -fo in.fo -pdf out.pdf`). Fonts are found by
// FOP's auto-detection of the system fonts (the Code-128 barcode font "Libre Barcode 128" among them).
using System.Diagnostics;

namespace ibex4;

public class FODocument
{
    /// <summary>Renders the XSL-FO read from foStream as PDF into pdfStream.</summary>
    public void generate(Stream foStream, Stream pdfStream)
    {
        var dir = Directory.CreateTempSubdirectory("ibex-fop-");
        try
        {
            var fo = Path.Combine(dir.FullName, "in.fo");
            var pdf = Path.Combine(dir.FullName, "out.pdf");
            var conf = Path.Combine(dir.FullName, "fop.xconf");
            using (var file = File.Create(fo))
                foStream.CopyTo(file);
            File.WriteAllText(conf, "<fop version=\"1.0\"><renderers><renderer mime=\"application/pdf\"><fonts><auto-detect/></fonts></renderer></renderers></fop>");
            var start = new ProcessStartInfo("fop") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[] { "-q", "-c", conf, "-fo", fo, "-pdf", pdf })
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start)!;
            var output = process.StandardOutput.ReadToEndAsync();
            var errors = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0 || !File.Exists(pdf))
                throw new InvalidOperationException($"fop failed ({process.ExitCode}): {output.Result}{errors}");
            using (var file = File.OpenRead(pdf))
                file.CopyTo(pdfStream);
        }
        finally
        {
            dir.Delete(true);
        }
    }
}
