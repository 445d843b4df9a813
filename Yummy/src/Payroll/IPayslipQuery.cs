/*
 * Declares async payslip reads, each wrapped in a ResultMessage: a single payslip or year-to-date
 * record by id, lists over a period for everyone, one employee, a contractor or a recruiter, and
 * payslip item types. Recruiter payslips come back as an IEnumerable, while the other period
 * queries return a List.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;
using Yummy.Payroll;

namespace Yummy.Payroll;

public interface IPayslipQuery
{
    Task<ResultMessage<Payslip>> GetPayslip(int payslipId);
    Task<ResultMessage<List<Payslip>>> GetPayslips(DateTime periodStart, DateTime periodEnd);
    Task<ResultMessage<List<Payslip>>> GetPayslips(DateTime periodStart, DateTime periodEnd, int employeeId);
    Task<ResultMessage<List<Payslip>>> GetPayslipsForContractor(DateTime periodStart, DateTime periodEnd, int contractorId);
    Task<ResultMessage<IEnumerable<Payslip>>> GetPayslipsForRecruiter(DateTime periodStart, DateTime periodEnd, int recruiterId);
    Task<ResultMessage<List<PayslipItemType>>> GetPayslipItemTypes();
    /// <summary>
    /// The year-to-date methods mirror the payslip methods one for one.
    /// </summary>
    Task<ResultMessage<PayslipYtd>> GetPayslipYtd(int payslipId);
    Task<ResultMessage<List<PayslipYtd>>> GetPayslipYtds(DateTime periodStart, DateTime periodEnd);
    Task<ResultMessage<List<PayslipYtd>>> GetPayslipYtds(DateTime periodStart, DateTime periodEnd, int employeeId);
    Task<ResultMessage<List<PayslipYtd>>> GetPayslipYtdsForContractor(DateTime periodStart, DateTime periodEnd, int contractorId);
    Task<ResultMessage<List<PayslipYtd>>> GetPayslipYtdsForRecruiter(DateTime periodStart, DateTime periodEnd, int recruiterId);

}
