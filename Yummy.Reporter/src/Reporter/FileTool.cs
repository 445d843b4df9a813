/*
 * Builds file paths for report output. It expands a %Desktop% token, creates the output folder and
 * any subfolder, and strips characters the platform rejects from the file and folder names. It
 * then appends a counter so that an existing file is not reused. SafeFolder and SafeFile are the
 * cleaning steps that PrepareOutputFilePath calls.
 */
using System;
using System.IO;
using System.Text;

namespace Yummy.Reporter;

public class FileTool
{
    public static string PrepareOutputFilePath(string preferredFilename, string outputFolder, string? subfolder = null)
    {
        var outputFolderPath = outputFolder;
        if (outputFolderPath.Contains("%Desktop%"))
        {
            outputFolderPath = outputFolderPath.Replace("%Desktop%", System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        }
        
        string outdir;
        if (subfolder != null)
        {
            outdir = Path.Combine(outputFolderPath, SafeFolder(subfolder));
        }
        else
        {
            outdir = outputFolderPath;
        }

        var parentOutDir = new DirectoryInfo(outputFolderPath);
        if (!parentOutDir.Exists)
        {
            parentOutDir.Create();
        }

        var outDirinfo = new DirectoryInfo(outdir);
        if (!outDirinfo.Exists)
        {
            outDirinfo.Create();
        }

        string actualfile = Path.Combine(outdir, SafeFile(preferredFilename));
        // A trailing dot gets a 1 appended, so the split below takes that 1 as the extension; for
        // example, report. becomes report.1.
        if (actualfile.EndsWith("."))
            actualfile += "1";
        //check for extension
        int extPos = actualfile.LastIndexOf(".");
        string extension = "";
        // A dot counts only when it lies after the last directory separator, so a dotted folder
        // such as out.d with a bare file name gives no extension.
        if (extPos > 1 && extPos > actualfile.LastIndexOf(Path.DirectorySeparatorChar))
        {
            extension = actualfile.Substring(extPos + 1);
            actualfile = actualfile.Substring(0, extPos);
        }

        string finalFilePath = actualfile + "." + extension;
        int counter = 1;
        // Counts up until a free name is found: with report.csv and report_1.csv present, the
        // result is report_2.csv.
        while (File.Exists(finalFilePath))
        {
            finalFilePath = $"{actualfile}_{counter}.{extension}";
            counter++;
        }

        return finalFilePath;
    }
    
    /// <summary>
    /// Creates a similar folder name that doesn't contain invalid path characters or directory separators
    /// </summary>
    public static string SafeFolder(string folder)
    {
        var safe = new StringBuilder(folder);
        foreach (var invalid in Path.GetInvalidPathChars())
        {
            safe.Replace(invalid, '_');
        }

        // Separators are replaced as well, so the subfolder stays a single level inside the output
        // folder.
        safe.Replace(Path.DirectorySeparatorChar, '_');
        safe.Replace(Path.AltDirectorySeparatorChar, '_');

        return safe.ToString();
    }
    
    /// <summary>
    /// Creates a similar filename that doesn't contain invalid file/folder characters
    /// </summary>
    public static string SafeFile(string file)
    {
        var safe = new StringBuilder(file);
        foreach (var invalid in Path.GetInvalidFileNameChars())
        {
            safe.Replace(invalid, '_');
        }

        return safe.ToString();
    }
}
