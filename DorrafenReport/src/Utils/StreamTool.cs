using System.Text;

namespace Dorrafen.Report.Utils;

public static class StreamTool
{
    /// <summary>The whole content of the stream (from its start, where it can seek) as UTF-8 text.</summary>
    public static string ToUtf8String(this Stream stream)
    {
        if (stream.CanSeek)
            stream.Position = 0;
        using var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, leaveOpen: true);
        return reader.ReadToEnd();
    }
}
