/*
 * Immutable snapshot of one employee account's starting balance, paid amount, balance, archive
 * flag and open/close dates.
 */
using System;

namespace Yummy.Employees;

public record EmployeeAccountBalance(
    int? PayslipId,
    int? AccountId,
    int EmployeeId,
    string AccountName,
    decimal StartingBalance,
    decimal Paid,
    decimal Balance,
    bool Archived,
    DateTime OpeningDate,
    DateTime? ClosingDate
);
