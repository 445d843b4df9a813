/*
 * Holds one immutable row of per-block figures: names and ids, record count, weights, counts and a
 * time span.
 */
namespace ZensaRix.Performance.Pick;

public record BlockSomethingDisplay(
    int BlockId,
    string? BlockName,
    int? EmployerId,
    int? ContractorId,
    string? ContractorName,
    string? StationName,
    int RecordCount,
    decimal Kgs,
    decimal OuterCount,
    decimal InnerCount,
    DateTime StartTime,
    DateTime EndTime);
