/*
 * Defines the three punnet issue kinds: opening, issue and closing.
 */
namespace Yummy.Packing.PunnetIssue;

public enum PunnetIssueType
{
    Opening,
    Issue,
    Closing
}
