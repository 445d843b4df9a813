/*
 * Message reporting a received pick tray check result, including raw text and any failure.
 */
using Yummy.Types;

namespace selvalia.PickTrays;

public record PickTrayQcResultReceived(
    Guid            MessageId,
    long            PickTrayQcId,
    DateTimeOffset  ResultReceivedAt,
    string          RawResult,
    bool            Failed,
    string?         ErrorMessage
) : IDeepMessage;
