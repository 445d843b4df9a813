namespace selvalia.PickTrays;

/// <summary>
/// Same fields as PickTrayQcOutput minus Id and IsProcessed; Failed does not require ErrorMessage.
/// </summary>
public record PickTrayQcResultReceived(
    long            PickTrayQcId,
    DateTimeOffset  ResultReceivedAt,
    string          RawResult,
    bool            Failed,
    string?         ErrorMessage
) : IDeepMessage;
