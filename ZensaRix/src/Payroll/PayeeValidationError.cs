/*
 * Holds an employee id and name together with a message text.
 */
namespace ZensaRix.Payroll
{
    /// <summary>
    /// Being a record, two instances are equal when all three values match.
    /// </summary>
    public record PayeeValidationError
    (
        int EmployeeId,
        string Name,
        string Message
    );
}
