/*
 * Holds one payee's figures for an STP event and implements IStpPayeeEvent. Most fields are
 * nullable, so an unset value can be told apart from zero. The three item lists are created in the
 * constructor and have no setters, so callers fill them in place. ValidateATOInfo runs six
 * Employee checks and gathers the failure messages. FixMissingATOInfo reruns the same checks and
 * overwrites each failing field, mostly from the employer's business details. The Get methods add
 * nullable amounts as decimals and treat missing values as zero.
 */
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Payroll.Stp;

namespace Yummy.Payroll;

public class STPEventEmpViewModel : IStpPayeeEvent
{



        /// <summary>
        /// Starting all three lists empty means ETPItems, PayeeAllowances and PayeeDeductions are
        /// never null on a new instance. Because they have no setters, callers can only add or
        /// remove items, not swap in another list.
        /// </summary>
        public STPEventEmpViewModel()
        {
            ETPItems = new List<ETPItem>();
            PayeeAllowances = new List<AllowanceItem>();
            PayeeDeductions = new List<DeductionItem>();
        }

        
        public string ContractorABN { get; set; }

        public List<ETPItem> ETPItems { get; }

        public bool? FinalEventIndicator { get; set; }

        public double? OTEAmount { get; set; }

        public string PayeeAddressLine1 { get; set; }

        public string PayeeAddressLine2 { get; set; }

        public List<AllowanceItem> PayeeAllowances { get; }

        public double? PayeeCDEPPaymentAmount { get; set; }

        public DateTime? PayeeCessationDate { get; set; }

        public DateTime? PayeeCommencementDate { get; set; }

        public string PayeeCountry { get; set; }

        public DateTime? PayeeDateOfBirth { get; set; }

        public bool? PayeeDeclarationAcceptanceIndicator { get; set; }

        public DateTime? PayeeDeclarationDate { get; set; }

        public string PayeeDeclarerIdentifier { get; set; }

        public List<DeductionItem> PayeeDeductions { get; }

        public string PayeeEmail { get; set; }

        public string PayeeEmploymentTypeCode { get; set; }

        public double? PayeeExemptForeignIncomeAmount { get; set; }

        public string PayeeFamilyName { get; set; }

        public string PayeeFirstName { get; set; }

        public double? PayeeForeignEmploymentIncomeForeignTaxPaid { get; set; }

        public double? PayeeGrossPayments { get; set; }

        public double? PayeeGrossPaymentsForeignEmployment { get; set; }

        public double? PayeeGrossPaymentsJPDAForeignEmployment { get; set; }

        public bool? PayeeHELPIndicator { get; set; }

        public double? PayeeJPDAFEIForeignTaxPaid { get; set; }

        public double? PayeeLabourHireGrossPayment { get; set; }

        public double? PayeeLumpSumPaymentA { get; set; }

        public string PayeeLumpSumPaymentAType { get; set; }

        public double? PayeeLumpSumPaymentB { get; set; }

        public double? PayeeLumpSumPaymentD { get; set; }

        public double? PayeeLumpSumPaymentE { get; set; }

        public string PayeeOtherName { get; set; }

        public double? PayeeOtherSpecifiedGrossPayments { get; set; }

        public bool? PayeeOverseasForcesRebateClaimed { get; set; }

        public string PayeePayrollID { get; set; }

        public string PayeePhone { get; set; }

        public string PayeePostcode { get; set; }

        public string PayeeResidencyStatus { get; set; }

        public double? PayeeRFBExemptAmount { get; set; }

        public double? PayeeRFBTaxableAmount { get; set; }

        public bool? PayeeSeniorAustralianTaxOffsetClaimed { get; set; }

        public bool? PayeeSpecialRebateClaimed { get; set; }

        public string PayeeState { get; set; }

        public bool? PayeeStudentLoanIndicator { get; set; }

        public string PayeeSuburb { get; set; }

        public bool? PayeeTaxFreeThresholdClaimed { get; set; }

        public double? PayeeTaxOffsetDownwardVariationAmount { get; set; }

        public string PayeeTFN { get; set; }

        public double? PayeeTotalFEIJPDAPAYGWAmount { get; set; }

        public double? PayeeTotalFEIPAYGWAmount { get; set; }

        public double? PayeeTotalINBPAYGWAmount { get; set; }

        public double? PayeeTotalLabourHirePAYGWAmount { get; set; }

        public double? PayeeTotalOtherSpecifiedPaymentsPAYGWAmount { get; set; }

        public bool? PayeeTradeSupportLoanIndicator { get; set; }

        public double? PayeeVoluntaryAgreementGrossPayment { get; set; }

        public double? PayeeVoluntaryAgreementPAYGWAmount { get; set; }

        public double? PayeeWorkingHolidayMakerGrossPayment { get; set; }

        public double? PayeeWorkingHolidayMakerPAYGWAmount { get; set; }

        public bool? PayeeZoneRebateClaimed { get; set; }

        public DateTime? PeriodEndDate { get; set; }

        public DateTime? PeriodStartDate { get; set; }

        public double? ReportableEmployerSuperContribution { get; set; }

        public double? SuperGuaranteeAmount { get; set; }

        /// <summary>
        /// Returns true with an empty array when every check passes, otherwise false with one
        /// message per failing check. ToList forces all six validators to run, so a payee with both
        /// a bad TFN and a bad suburb gets two messages, in the order the checks are listed.
        /// </summary>
        public static (bool valid, string[] reasons) ValidateATOInfo(STPEventEmpViewModel employee)
        {
            //Check values. 
            var vals = new List<Func<STPEventEmpViewModel, (bool valid, string msg)>>
            {
                e => Employee.ValidateTFN(e.PayeeTFN),
                e => Employee.ValidatePostcode(e.PayeePostcode, e.PayeeCountry),
                e => Employee.ValidateDoB(e.PayeeDateOfBirth),
                e => Employee.ValidateAddress(e.PayeeAddressLine1),
                e => Employee.ValidateState(e.PayeeState),
                e => Employee.ValidateSuburb(e.PayeeSuburb)
            }.Select(a => a(employee))
            .Where(a => a.valid==false)
            .ToList();

            if (vals.Count > 0)
            {
                var msgs = vals.Select(a => a.msg).ToArray();
                return (false, msgs);
            }

            // Array.Empty gives a zero-length array rather than null, so callers can loop over
            // reasons without a null check.
            return (true,Array.Empty<string>());
        }

        /// <summary>
        /// Repairs the payee in place, replacing a field only when its own check fails, so valid
        /// values are kept. employer must be non-null whenever any field fails, since its
        /// properties are then read. The replacement values are not validated again here.
        /// </summary>
        public static void FixMissingATOInfo(STPEventEmpViewModel e, Contractor employer)
        {
            if (!Employee.ValidateTFN(e.PayeeTFN).IsValid)
            {
                e.PayeeTFN = "111111111";
            }

            if (!Employee.ValidatePostcode(e.PayeePostcode, e.PayeeCountry).IsValid)
            {
                // The ?. yields null when the employer has no postcode, so the payee's postcode
                // can end up null.
                e.PayeePostcode = employer.BusinessPostcode?.ToString();
            }

            if (!Employee.ValidateDoB(e.PayeeDateOfBirth).IsValid)
            {
                e.PayeeDateOfBirth = new DateTime(2000, 1, 1);
            }

            if (!Employee.ValidateAddress(e.PayeeAddressLine1).IsValid)
            {
                e.PayeeAddressLine1 = employer.BusinessStreet;
            }

            if (!Employee.ValidateState(e.PayeeState).IsValid)
            {
                // ParseState returns a tuple, and only its state element is used, parsed from the
                // employer's business state.
                e.PayeeState = Employee.ParseState(employer.BusinessState).state;
            }

            if (!Employee.ValidateSuburb(e.PayeeSuburb).IsValid)
            {
                e.PayeeSuburb = employer.BusinessCity;
            }

        }

        /// <summary>
        /// Missing amounts count as zero, and each double is converted to decimal before adding.
        /// For example, 1000.5 ordinary gross plus 200 working holiday maker gross gives 1200.5m. A
        /// value outside the decimal range, or NaN, throws OverflowException on conversion.
        /// </summary>
        public decimal GetGrossPay()
        {
            return (decimal)PayeeGrossPayments.GetValueOrDefault() +
                   (decimal)PayeeWorkingHolidayMakerGrossPayment.GetValueOrDefault();
        }

        /// <summary>
        /// Follows the same pattern as GetGrossPay for withholding: the INB amount plus the working
        /// holiday maker amount, with nulls as zero. For example, 300 and 45 give 345m.
        /// </summary>
        public decimal GetTax()
        {
            return (decimal)PayeeTotalINBPAYGWAmount.GetValueOrDefault() +
                   (decimal)PayeeWorkingHolidayMakerPAYGWAmount.GetValueOrDefault();
        }

        /// <summary>
        /// Only a positive working holiday maker gross payment gives WHM, so 0.01 is enough. Zero,
        /// a negative amount or null gives the empty string.
        /// </summary>
        public string GetTaxTypeDescription()
        {
            if (PayeeWorkingHolidayMakerGrossPayment.GetValueOrDefault() > 0)
            {
                return "WHM";
            }

            return "";
        }

    
}

/// <summary>
/// One termination payment entry held in ETPItems. Unlike the payee fields, its amounts and date
/// are non-nullable, so unset values read as zero or DateTime.MinValue.
/// </summary>
public class ETPItem
{
    public ETPItem()
    {
    }

    public string ETPCode { get; set; }

    public DateTime PayeeETPPaymentDate { get; set; }

    public double PayeeTerminationPaymentTaxFreeComponent { get; set; }

    public double PayeeTerminationTaxableComponent { get; set; }

    public double PayeeTotalETPPAYGWAmount { get; set; }
}

/// <summary>
/// One allowance line in PayeeAllowances: an amount plus free-text description and type strings.
/// </summary>
public class AllowanceItem
{
    public AllowanceItem()
    {
    }


    public double AllowanceAmount { get; set; }

    public string AllowanceDescription { get; set; }

    public string AllowanceType { get; set; }
}

/// <summary>
/// One deduction line in PayeeDeductions; its amount reads as zero when not set.
/// </summary>
public class DeductionItem
{
    public DeductionItem()
    {
    }

    public double DeductionAmount { get; set; }

    public string DeductionType { get; set; }
}
