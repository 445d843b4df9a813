/*
 * Carries a picture file path with a fresh Id, and wraps itself with organisation, user and
 * station into an envelope.
 */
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
    /// Set once when the instance is built, so each operation keeps its own Id.
    /// </summary>
    public Guid Id { get; } = Guid.NewGuid();
    public string Filepath { get; }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<UploadQAPictureOperation>.Create(this, orgCode, username, stationName);
    }
}
