/*
 * Holds one employee's figures for a work date: picked weight, rubbish weight and hours picking,
 * plus optional contractor and employee names. All values come in through the constructor, and the
 * private setters keep them read-only outside the class.
 */
using System;

namespace Yummy.Performance;


public class PerfPackerPunnet
{
    public PerfPackerPunnet(DateTime workDate, int employeeId, double pickedWeight, double rubbishWeight, 
        double hoursPicking, string? contractorName, string? employeeName)
    {
        WorkDate = workDate;
        EmployeeId = employeeId;
        PickedWeight = pickedWeight;
        RubbishWeight = rubbishWeight;
        HoursPicking = hoursPicking;
        ContractorName = contractorName;
        EmployeeName = employeeName;
    }

    public DateTime WorkDate { get; private set; }
    public int EmployeeId { get; private set; }
    public double PickedWeight { get; private set; }
    public double RubbishWeight { get; private set; }
    public double HoursPicking { get; private set; }
    public string? ContractorName { get; private set; }
    public string? EmployeeName { get; private set; }
}
