/*
 * Holds one dated, typed pay amount; value equality drives leftover matching.
 */
namespace Yummy.Employees;
public record EmployeeAccountTransaction(
    int? PayslipItemId,
    
    DateTime TransactionDate,
    int PayItemType,
    string Description,
    decimal Amount);
