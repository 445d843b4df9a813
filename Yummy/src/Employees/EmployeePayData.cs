/*
 * Declares two immutable positional records holding per-employee pay data, each keyed by
 * EmployeeId with name and employer fields; one carries decimal amounts, the other an array of
 * DeductionBalance entries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Yummy.Employees;

/// <summary>
/// Record equality is by value and compares every listed field, so two totals for the same employee
/// are equal only if every amount also matches.
/// </summary>
public record EmployeePayTotalRecord(
    int EmployeeId,
    string FirstName,
    string LastName,
    string Employer,
    decimal Wage,
    decimal Tax,
    decimal NetPay,
    decimal SuperGuarantee,
    decimal SuperRESC,
    decimal SuperSalarySacrifice,
    decimal Deductions,
    decimal ChildSupport,
    decimal AllowancesNoTax,
    decimal LoanRepayment);

/// <summary>
/// Represents employee deduction information including balances
/// </summary>
public record EmployeeDeductionRecord(
    int EmployeeId,
    string FirstName,
    string LastName,
    string Employer,
    DeductionBalance[] Deductions);
