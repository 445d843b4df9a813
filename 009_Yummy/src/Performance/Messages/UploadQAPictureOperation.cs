namespace Yummy.Performance.Messages;

using System;
using Types;

public class UploadQAPictureOperation : IYummyOperation
{
    public UploadQAPictureOperation(string filepath)
    {
        this.Filepath = filepath;
    }

    /// <summary>
    /// Returns a new Guid on every read, so two reads of Id never match; store it if it must stay
    /// stable.
    /// </summary>
    public Guid Id => Guid.NewGuid();
    public string Filepath { get; }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<UploadQAPictureOperation>.Create(this, orgCode, username, stationName);
    }
}
