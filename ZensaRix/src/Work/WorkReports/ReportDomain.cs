/*
 * There are five report domains numbered from zero, so Picking is the default value.
 */
namespace ZensaRix.Work.WorkReports;

public enum ReportDomain
{
    Picking, Packing, Piecework, Hourly
    , Totals
}
