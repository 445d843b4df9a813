/*
 * Result record for one pick tray check, with raw text, processing flag and failure details.
 */
namespace selvalia.PickTrays;

public record PickTrayQcOutput(
    long?          Id,
    long             PickTrayQcId,
    DateTimeOffset   ResultReceivedAt,
    string           RawResult,
    bool             IsProcessed,
    bool             Failed,
    string?          ErrorMessage
);
