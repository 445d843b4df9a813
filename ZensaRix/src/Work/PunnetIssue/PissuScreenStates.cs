/*
 * There are four screen states numbered from zero, so Status is the default value.
 */
namespace ZensaRix.Work.PunnetIssue
{
    public enum PissuScreenStates
    {
        Status,
        Sheet,
        Day,
        Loading
    }
}
