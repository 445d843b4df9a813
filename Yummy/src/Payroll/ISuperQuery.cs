/*
 * Declares reads of super funds, the default fund optionally for a contractor, and contractor
 * super records between two dates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Payroll;

public interface ISuperQuery
{
    Task<IEnumerable<SuperFund>> GetSuperFunds();

    Task<SuperFund> GetDefaultSuperFund(int? contractorId = null);

    Task<ResultMessage<IEnumerable<EmployeeSuperRecord>>> GetContractorSuperAsync(DateTime start, DateTime end, int contractorId);


}
