/*
 * Registers two report layouts, one WPF and one CSV, for an employer payment allocation report,
 * and sends each run request by format to the shared runner on the payslips report interface along
 * with the injected reporting service. The practice method fills in the report data: it reads
 * dates, employer, organisation, payslips and rates from the dictionary, builds an in-house or
 * contractor payroll report, and merges and sorts its cost allocations. It then writes flags, two
 * row lists and column totals back into the same dictionary. Each input key is cast directly, so
 * the caller must supply every one with the expected type.
 */
using Dorrafen.Report;

using System; // for DateTime
using System.IO; // for Stream
using System.Collections.Generic; // for List and Dictionary
using System.Threading.Tasks; // for Task
using Yummy.Contractors;
using Yummy.Central;
using Yummy.Types; // for Result
using Yummy.Payroll; // for Payroll payslip stuff
using System.Linq;



namespace Yummy.Reporter.Payroll;

public class EmployerPaymentAllocation : ITalredexEmployerPayslipsReport {
    /// <summary>
    /// The same name constants are used both when registering templates and when picking one in
    /// RunReport, so the two stay in step.
    /// </summary>
    public const string REPORTNAME_EmployerPaymentAllocationWpf   = "EmployerPaymentAllocationWpf";
    public const string REPORTNAME_EmployerPaymentAllocationCsv   = "EmployerPaymentAllocationCsv";
    /// <summary>
    /// Pairs each report name with its template resource name; the WPF entry uses the XML template.
    /// </summary>
    public static IEnumerable<ReportInfo> GetReportInfos () {
        var wpf = new ReportInfo.Builder()
            .CsXml(REPORTNAME_EmployerPaymentAllocationWpf)
            .TemplateFileName("Yummy.Reporter.Payroll.Employer.payment_allocation.xml")
            .Build();

        var csv = new ReportInfo.Builder()
            .CsCsv(REPORTNAME_EmployerPaymentAllocationCsv)
            .TemplateFileName("Yummy.Reporter.Payroll.Employer.payment_allocation.csv")
            .Build();

        return [wpf, csv];
    }

    private IReportingService reportingService;
    public  EmployerPaymentAllocation (IReportingService reportingService) {
        this.reportingService = reportingService;
    }

    public string ReportName => "Payment Allocation";

    public string[] Formats => ["wpf", "csv"];

    /// <summary>
    /// The format match is case-sensitive, so "CSV" or a null format returns a failed result
    /// instead of throwing.
    /// </summary>
    public Task<ResultMessage<Stream>> RunReport (IDictionary<string, Object> data, string format) => format switch {
        "csv" => ITalredexEmployerPayslipsReport.run(data, REPORTNAME_EmployerPaymentAllocationCsv, reportingService),
        "wpf" => ITalredexEmployerPayslipsReport.run(data, REPORTNAME_EmployerPaymentAllocationWpf, reportingService),
        _     => Task.FromResult(ResultMessage<Stream>.Fail("unsupported format " + format))
    };




    /// <summary>
    /// Although declared async, nothing is awaited, so the body runs synchronously. A missing key
    /// throws KeyNotFoundException and a wrongly typed value throws InvalidCastException. The rates
    /// must be boxed decimals, because unboxing a boxed double as decimal fails.
    /// </summary>
    public async Task practice(string format, Dictionary<string,Object> data) { 
        var startDate = (DateTime)data["startDate"];
        var endDate   = (DateTime)data["endDate"];
        var employer  = (Contractor) data["employer"];
        var org       = (Organisation) data["org"];
        var payslips  = (IEnumerable<PayslipDisplayViewModel>) data["payslips"];
        var superRate = (decimal) data["superRate"];
        var gstRate   = (decimal) data["gstRate"];

        data["EmployerName"] = employer.GetOfficialName();
        data["endDateString"] = endDate.ToShortDateString();
        
        // The week comes from the first payslip's PayPeriodEnd, so an empty payslip sequence makes
        // First throw. Only the contractor branch takes the GST rate.
        IBusinessPayrollReport businessPayrollReport =
            employer.IsInternal 
                ? InHousePayrollReport       .FromPayslips(YummyWeek.FromDate(payslips.First().PayPeriodEnd), payslips, employer, superRate)
                : ContractorBusinessPayrollReport.FromPayslips(YummyWeek.FromDate(payslips.First().PayPeriodEnd), payslips, employer, gstRate, superRate);

        // The merged allocations are sorted by cost centre code, location, category, activity and
        // cost type, so both row lists below come out in the same order.
        var costs = BusinessCostAllocation.MergeHourly(businessPayrollReport.CostCentres
            .GetAllocations())
            .OrderBy(a => a.LocationCostCentreCode)
            .ThenBy(a => a.LocationName)
            .ThenBy(a => a.Category)
            .ThenBy(a => a.ActivityName)
            .ThenBy(a => a.CostTypeName)
            .ToList()
            ;

        // Each flag is true only when more than one distinct value appears. For example, if every
        // allocation is in one state, doStates is false. With no allocations, every count is 0 and
        // all flags are false.
        data["doOrgs"]    = costs.Select(a => a.OrgCode).Distinct().Count() > 1;
        data["doStates"]  = costs.Select(a => a.State).Distinct().Count() > 1;
        data["doRegions"] = costs.Select(a => a.Region).Distinct().Count() > 1;
        data["doGlCodes"] = costs.Select(a => a.GlCode).Distinct().Count() > 1;
        // This compares distinct categories with distinct division names. For example, 2 divisions
        // with 3 categories gives true, while one category per division gives equal counts and
        // false.
        data["doCats"]    = costs.Select(a => a.Category).Distinct().Count() > costs.Select(a => a.DivisionName).Distinct().Count();
        // Money values here are currency strings with two decimals in the current culture, while
        // HoursWorked stays numeric. Unlike rows, these entries carry no DivisionName.
        var entryDic = new List<object>();
        foreach (var cost in costs) {
            var entryDic1 = new Dictionary<string, Object>();
            entryDic1["DivisionCode"]  = cost.DivisionCode  ;              
            entryDic1["State"       ]  = cost.State          ; 
            entryDic1["Region"      ]  = cost.Region         ; 
            entryDic1["LocationName"]  = cost.LocationName   ; 
            entryDic1["OrgCode"     ]  = cost.OrgCode        ; 
            entryDic1["Category"    ]  = cost.Category       ; 
            entryDic1["GlCode"      ]  = cost.GlCode         ; 
            entryDic1["CostTypeName"]  = cost.CostTypeName   ; 
            entryDic1["ActivityName"]  = cost.ActivityName   ; 
            entryDic1["GrossCost"   ]  = $"{cost.GrossCost:c2}"    ; 
            entryDic1["HoursWorked" ]  = cost.HoursWorked    ; 
            entryDic1["Super"       ]  = $"{cost.Super:c2}"        ; 
            entryDic1["Commission"  ]  = $"{cost.Commission:c2}"   ; 
            entryDic1["Workcover"   ]  = $"{cost.Workcover:c2}"    ; 
            entryDic1["PayrollTax"  ]  = $"{cost.PayrollTax:c2}"   ; 
            entryDic1["Subtotal"    ]  = $"{cost.Subtotal:c2}"     ; 
            entryDic1["Gst"         ]  = $"{cost.GstAmount:c2}" ; 
            entryDic1["Total"       ]  = $"{cost.Total:c2}"        ; 
            // The cost centre code is derived per allocation from the organisation's code.
            entryDic1["CostCentreCode"]  = cost.GetCostCentreCode(org.Code);
            entryDic.Add(entryDic1);
        }
        data["Costs"] = entryDic;

        // Repeats the same allocations with DivisionName added. Money values are fixed six-decimal
        // strings without currency symbols, so 1234.5 becomes 1234.500000 with the culture's
        // decimal separator.
        var rows = new List<object>();
        foreach (var cost in costs) {
            var entryDic1 = new Dictionary<string, Object>();
            entryDic1["DivisionCode"]  = cost.DivisionCode  ;              
            entryDic1["DivisionName"]  = cost.DivisionName  ;              
            entryDic1["State"       ]  = cost.State          ; 
            entryDic1["Region"      ]  = cost.Region         ; 
            entryDic1["LocationName"]  = cost.LocationName   ; 
            entryDic1["OrgCode"     ]  = cost.OrgCode        ; 
            entryDic1["Category"    ]  = cost.Category       ; 
            entryDic1["GlCode"      ]  = cost.GlCode         ; 
            entryDic1["CostTypeName"]  = cost.CostTypeName   ; 
            entryDic1["ActivityName"]  = cost.ActivityName   ; 
            entryDic1["GrossCost"   ]  = $"{cost.GrossCost:F6}"    ; 
            entryDic1["HoursWorked" ]  = cost.HoursWorked    ; 
            entryDic1["Super"       ]  = $"{cost.Super:F6}"        ; 
            entryDic1["Commission"  ]  = $"{cost.Commission:F6}"   ; 
            entryDic1["Workcover"   ]  = $"{cost.Workcover:F6}"    ; 
            entryDic1["PayrollTax"  ]  = $"{cost.PayrollTax:F6}"   ; 
            entryDic1["Subtotal"    ]  = $"{cost.Subtotal:F6}"     ; 
            entryDic1["Gst"         ]  = $"{cost.GstAmount:F6}" ; 
            entryDic1["Total"       ]  = $"{cost.Total:F6}"        ; 
            entryDic1["CostCentreCode"]  = cost.GetCostCentreCode(org.Code);
            rows.Add(entryDic1);
        }
        data["rows"] = rows;

        // Totals are summed from unrounded values before formatting. Two rows of 0.004 each
        // display as 0.00, yet their total of 0.008 displays as 0.01.
        data["GrossTotal"  ] = $"{costs.Sum(a => a.GrossCost):c2}";
        data["Super"       ] = $"{costs.Sum(a => a.Super):c2}"; 
        data["Workcover"   ] = $"{costs.Sum(a => a.Workcover):c2}"; 
        data["PayrollTax"  ] = $"{costs.Sum(a => a.PayrollTax):c2}"; 
        data["Commission"  ] = $"{costs.Sum(a => a.Commission):c2}"; 
        data["Subtotal"    ] = $"{costs.Sum(a => a.Subtotal):c2}"; 
        data["GstAmount"   ] = $"{costs.Sum(a => a.GstAmount):c2}"; 
        data["Total"       ] = $"{costs.Sum(a => a.Total):c2}"; 


    }

}
