/*
 * Asynchronous contract for building, regenerating and submitting pay-event records, and for the
 * sign-in session they depend on. Each builder takes an employer, year-to-date payslip or summary
 * data, employee records and the name of whoever accepted, and returns a ResultMessage wrapping an
 * StpHistory. That record is the input that SubmitPayEventAsync and CheckResponseAsync take.
 */
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Payroll;
using Yummy.Types;

namespace ZensaRix.Payroll.Stp;

public interface IStpService
{
    string SignedInUsername { get; }

    Task<ResultMessage<StpHistory>> AddContractorPayRunAsync(Contractor employer, IEnumerable<PayslipYtd> payslips, IEnumerable<OrgEmployeeDto> employees, string acceptedBy);
    /// <summary>
    /// isUpdate and isReplacement are separate flags, so callers set each one independently when
    /// regenerating an existing record.
    /// </summary>
    Task<ResultMessage<StpHistory>> RegenerateContractorPayrunAsync(StpHistory stpRecord, Contractor employer,
                                                            IEnumerable<PayslipYtd> payslips, IEnumerable<OrgEmployeeDto> employees,
                                                            bool isUpdate, bool isReplacement, string acceptedBy);

    Task<ResultMessage<StpHistory>> UpdateThisFinalEventAsync(StpHistory stpRecord, Contractor employer, IEnumerable<PaymentSummaryYtd> paygs, IEnumerable<OrgEmployeeDto> employees, string acceptedBy, string previousBMSId);
    Task<ResultMessage<StpHistory>> UpdateIndividualFinalRecordAsync(StpHistory stpRecord1, Contractor employer, PaymentSummaryYtd payg, OrgEmployeeDto employee, string acceptedBy);
    Task<ResultMessage<StpHistory>> AddEmployerFinalUpdateAsync(Contractor employer, IEnumerable<PaymentSummaryYtd> paygs, IEnumerable<OrgEmployeeDto> employees, string acceptedBy, string previousBMSId);

    /// <summary>
    /// Sign-in and the signed-in check both return a string result, while SignedInUsername exposes
    /// the name as a plain property.
    /// </summary>
    Task<ResultMessage<string>> SignInAsync();

    Task<ResultMessage<string>> IsSignedInAsync();

    Task<ResultMessage> SignOutAsync();

    // Submit pay event to ATO, and recieve a BMSID
    Task<ResultMessage> SubmitPayEventAsync(StpHistory stp);

    // Check the status of a pay event, and attempt to download failure reports
    Task<ResultMessage> CheckResponseAsync(StpHistory stp, string registeredEmail);
}
