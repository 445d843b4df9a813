/*
 * There are three packer states numbered from zero, so Active is the default value.
 */
namespace ZensaRix.Work.PunnetIssue
{
    public enum PotentialPackerState
    {
        Active,
        HasBalance,
        New
    }
}
