/*
 * Defines lookup records for time zones and states, plus a fixed list of Australian states mapped
 * to time zone identifiers.
 */
namespace Yummy.List;

public record Timezone(
    string Name,
    string CurrentOffset,
    bool IsCurrentlyDst);

/// <summary>
/// The Timezone member here is a plain string identifier, not a Timezone record.
/// </summary>
public record State(
    string Name,
    string ShortName,
    string Timezone)
{
    /// <summary>
    /// Builds a new eight-entry array on each call; ACT, NSW and VIC share one Windows time zone
    /// ID.
    /// </summary>
    public static State[] GetAustralianStates() =>
    [
        new ("Australian Capital Territory", "ACT", 
            "AUS Eastern Standard Time"),
        new ("New South Wales", "NSW", 
            "AUS Eastern Standard Time"),
        new ("Northern Territory", "NT", 
            "AUS Central Standard Time"),
        new ("Queensland", "QLD", 
            "E. Australia Standard Time"),
        new ("South Australia", "SA", 
            "Cen. Australia Standard Time"),
        new ("Tasmania", "TAS", 
            "Tasmania Standard Time"),
        new ("Victoria", "VIC", 
            "AUS Eastern Standard Time"),
        new ("Western Australia", "WA", 
            "W. Australia Standard Time")
    ];
}
