/*
 * Defines pay run stages, running from not applicable through uninitialised to paid.
 */
namespace Yummy.Payroll;

public enum PayRunState
{
    NotApplicable,
    Uninitialised,
    Initialised,
    Finalised,
    Paid
}
