/*
 * Tracks one employee deduction and works out what is still owed.
 */
namespace Yummy.Employees;

public record DeductionBalance(int EmployeeId, string Deduction, decimal OpeningBalance, decimal PaidAmount)
{
    public decimal BalanceAmount()
    {
        // Goes negative on overpayment: 100 opening, 120 paid gives -20.
        return (OpeningBalance - PaidAmount);
    }
    
}
