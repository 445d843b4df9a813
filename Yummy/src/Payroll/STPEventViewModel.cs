/*
 * Builds one pay event: employer header fields plus a list of payee records keyed by payroll ID. A
 * factory creates the header; the Contractor overload derives the transaction ID and event time,
 * then hands off to the string overload. SingleTouchAddPayEventEmployeePayment must run first for
 * each payee because it is the only method that creates a record. The other SingleTouchAdd methods
 * add amounts to that record and throw if the payee is missing. Totals, period bounds and the
 * final flag are computed from EventRecords on each call, so they reflect whatever has been added
 * up to that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Yummy.Contractors;
using Yummy.Central;
using Yummy.Logging;
using Yummy.Payroll.Stp;

namespace Yummy.Payroll;

public class STPEventViewModel : IStpPayEvent
{
	/// <summary>
	/// Receives whatever is assigned to ProductID, because the getter of that property ignores
	/// assignments.
	/// </summary>
	private string ignoreProductId;

	public string BMSID { get; set; }
	public string BranchID { get; set; }
	/// <summary>
	/// Reads back as the same fixed literal whatever was assigned, so both factories and
	/// CopyShallow end up with that literal no matter what ProductID they pass.
	/// </summary>
	public string ProductID
	{
		get { return "940809"; }
		set { ignoreProductId = value; }
	}
	public int CompanyID { get; set; }

	public string DeclarationAcceptedBy { get; set; }
	public decimal EmployerPeriodW1 { get; set; }
	public decimal EmployerPeriodW2 { get; set; }

	public List<string> ErrorList { get; set; }
	public DateTime EventDate { get; set; }

	/// <summary>
	/// Alias of EventDate, kept out of JSON output so serialized events do not carry the same
	/// timestamp twice.
	/// </summary>
	[JsonIgnore]
	public DateTime RunDateTimeStamp => EventDate;

	/// <summary>
	/// Alias of PaymentDate, also excluded from JSON for the same reason.
	/// </summary>
	[JsonIgnore]
	public DateTime PayUpdateDate => PaymentDate;

	public List<STPEventEmpViewModel> EventRecords { get; set; }
	public bool IsFullFileReplacement { get; set; }
	public bool IsUpdate { get; set; }
	public string OrgABN { get; set; }
	public string OrgName { get; set; }

	public DateTime PaymentDate { get; set; }
	public string PayrollGroupID { get; set; }
	public string PayrollTrxID { get; set; }
	public int RecordID { get; set; }

	/// <summary>
	/// Starts EventRecords empty so the Find and Add calls in the SingleTouchAdd methods never meet
	/// a null list.
	/// </summary>
	public STPEventViewModel()
	{
		EventRecords = new List<STPEventEmpViewModel>();
	}

	/// <summary>
	/// Sums regular gross and working holiday maker gross over every payee, counting a null amount
	/// as zero. For example, payees with (1000, null) and (200, 50) total 1250. Each double is cast
	/// to decimal, and that cast throws OverflowException for values outside decimal's range.
	/// </summary>
	public decimal GetGrossPay()
	{
		return EventRecords.Sum(a => (decimal)a.PayeeGrossPayments.GetValueOrDefault() + (decimal)a.PayeeWorkingHolidayMakerGrossPayment.GetValueOrDefault());
	}

	/// <summary>
	/// Same pattern as GetGrossPay, but it adds the regular withholding amount and the working
	/// holiday maker withholding amount for each payee.
	/// </summary>
	public decimal GetTax()
	{
		return EventRecords.Sum(a => (decimal)a.PayeeTotalINBPAYGWAmount.GetValueOrDefault() + (decimal)a.PayeeWorkingHolidayMakerPAYGWAmount.GetValueOrDefault());
	}

	/// <summary>
	/// True when at least one payee has FinalEventIndicator set; a null indicator counts as false,
	/// and an empty list gives false.
	/// </summary>
	public bool IsEOFYFinal()
	{
		return EventRecords.Any(a => a.FinalEventIndicator.GetValueOrDefault());
	}
	/// <summary>
	/// Throws InvalidOperationException when EventRecords is empty or any payee has a null
	/// PeriodStartDate, because Min needs at least one element and .Value needs a value.
	/// </summary>
	public DateTime GetPeriodStart()
	{
		return EventRecords.Min(a => a.PeriodStartDate.Value);
	}
	/// <summary>
	/// Same preconditions as GetPeriodStart, applied to PeriodEndDate, and it takes the latest
	/// date.
	/// </summary>
	public DateTime GetPeriodEnd()
	{
		return EventRecords.Max(a => a.PeriodEndDate.Value);
	}

	/// <summary>
	/// Runs FixMissingATOInfo on each payee in list order, passing the employer each time; result
	/// is never changed, so the method returns 0.
	/// </summary>
	public int CorrectEvents(Contractor employer)
	{
		var result = 0;

		foreach (STPEventEmpViewModel payee in EventRecords)
		{
			STPEventEmpViewModel.FixMissingATOInfo(payee, employer);
		}

		return result;
	}

	/// <summary>
	/// Returns the live EventRecords list typed as the interface, not a copy.
	/// </summary>
	public IEnumerable<IStpPayeeEvent> GetPayees()
	{
		return EventRecords;
	}

	/// <summary>
	/// Inserts or updates a payee: the first call for a payroll ID appends a new record, and later
	/// calls with the same ID overwrite its identity, address and period fields. The match is an
	/// ordinal string comparison, so "E1" and "e1" are two different payees.
	/// </summary>
	public bool SingleTouchAddPayEventEmployeePayment(string employerABN, string empPayrollID, string empTfn, string empContractorABN, string empFamilyName, string empFirstName, string empOtherNames, DateTime? empDateOfBirth, DateTime? empHiredDate, DateTime? empTermDate, string empAddressLine1, string empAddressLine2, string empSuburb, string empState, string empPostCode, string empCountry, string empEmail, string empPhone, DateTime? payEventStartDate, DateTime? payEventEndDate, bool payEventFinalEventIndicator, ref string error)
	{
		// Nothing in the method reassigns this flag; a failure would surface as an exception
		// instead.
		var result = true; //HIGH STAKES assume success
		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			record = new STPEventEmpViewModel();
			EventRecords.Add(record);
		}

		record.PayeePayrollID = empPayrollID;
		record.PayeeTFN = empTfn;
		record.ContractorABN = empContractorABN;
		record.PayeeFamilyName = empFamilyName;
		record.PayeeFirstName = empFirstName;
		record.PayeeOtherName = empOtherNames;
		record.PayeeDateOfBirth = empDateOfBirth;
		record.PayeeCommencementDate = empHiredDate;
		record.PayeeCessationDate = empTermDate;
		record.PayeeAddressLine1 = empAddressLine1;
		record.PayeeAddressLine2 = empAddressLine2;
		record.PayeeSuburb = empSuburb;
		record.PayeeState = empState;
		record.PayeePostcode = empPostCode;
		record.PayeeCountry = empCountry;
		record.PayeeEmail = empEmail;
		record.PayeePhone = empPhone;
		record.PeriodStartDate = payEventStartDate;
		record.PeriodEndDate = payEventEndDate;
		record.FinalEventIndicator = payEventFinalEventIndicator;

		return result;
	}

	/// <summary>
	/// Appends an allowance to an existing payee. There is no duplicate check, so calling twice
	/// with the same type adds two items. The decimal amount is stored as double.
	/// </summary>
	public bool SingleTouchAddPayEventEmployeeAllowance(string employerABN, string empPayrollID, string allowanceType, string allowanceDescription, decimal allowanceYTDAmount, ref string error)
	{
		var result = true; //HIGH STAKES assume succes

		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			// Every later SingleTouchAdd method repeats this guard, so the payment method must be
			// called for the payee before any of them.
			throw new Exception("Employee not found. Add the employee details first.");
		}

		record.PayeeAllowances.Add(new AllowanceItem()
		{
			AllowanceType = allowanceType,
			AllowanceDescription = allowanceDescription,
			AllowanceAmount = (double)allowanceYTDAmount
		});

		return result;
	}

	public bool SingleTouchAddPayEventEmployeeDeduction(string employerABN, string empPayrollID, string deductionType, decimal deductionYTDAmount, ref string error)
	{
		var result = true; //HIGH STAKES assume succes

		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			throw new Exception("Employee not found. Add the employee details first.");
		}

		// Deduction types are unique per payee, so a second call with the same type throws instead
		// of adding or replacing.
		if (record.PayeeDeductions.Find(x => x.DeductionType == deductionType) != null)
		{
			throw new Exception($"ItemAlreadyExistsInList EmployeeDeduction, {deductionType}, {empPayrollID}");
		}

		record.PayeeDeductions.Add(new DeductionItem()
		{
			DeductionType = deductionType,
			DeductionAmount = (double)deductionYTDAmount
		});

		return result;
	}

	/// <summary>
	/// Overwrites the payee's wage and withholding totals on every call, so the last call wins;
	/// each decimal is converted to double for storage.
	/// </summary>
	public bool SingleTouchAddPayEventEmployeeWageAmounts(string employerABN, string empPayrollID, decimal empGrossPayYTDAmount, decimal empPAYGWTaxYTDAmount, decimal empCDEPYTDAmount, decimal empExemptForeignEmploymentIncomeYTDAmount, decimal empRFBTaxableYTDAmount, decimal empRFBExemptYTDAmount, decimal empOtherSpecifiedGrossPaymentYTDAmount, decimal empTotalOtherSpecifiedPaymentsPAYGWTaxYTDAmount, ref string error)
	{
		var result = true; //HIGH STAKES assume succes

		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			throw new Exception("Employee not found. Add the employee details first.");
		}

		record.PayeeGrossPayments = (double)empGrossPayYTDAmount;
		record.PayeeTotalINBPAYGWAmount = (double)empPAYGWTaxYTDAmount;
		record.PayeeCDEPPaymentAmount = (double)empCDEPYTDAmount;
		record.PayeeExemptForeignIncomeAmount = (double)empExemptForeignEmploymentIncomeYTDAmount;
		record.PayeeRFBTaxableAmount = (double)empRFBTaxableYTDAmount;
		record.PayeeRFBExemptAmount = (double)empRFBExemptYTDAmount;
		record.PayeeOtherSpecifiedGrossPayments = (double)empOtherSpecifiedGrossPaymentYTDAmount;
		record.PayeeTotalOtherSpecifiedPaymentsPAYGWAmount = (double)empTotalOtherSpecifiedPaymentsPAYGWTaxYTDAmount;

		return result;
	}

	/// <summary>
	/// Sets the payee's super guarantee, reportable contribution and ordinary time earnings; a
	/// repeat call replaces the earlier values.
	/// </summary>
	public bool SingleTouchAddPayEventEmployeeSuperAmounts(string employerABN, string empPayrollID, decimal employerSGCYTDAmount, decimal employerAdditionalYTDAmount, decimal empOrdTimeEarningsYTDAmount, ref string error)
	{
		var result = true; //HIGH STAKES assume succes

		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			throw new Exception("Employee not found. Add the employee details first.");
		}

		record.SuperGuaranteeAmount = (double)employerSGCYTDAmount;
		record.ReportableEmployerSuperContribution = (double)employerAdditionalYTDAmount;
		record.OTEAmount = (double)empOrdTimeEarningsYTDAmount;

		return result;
	}

	/// <summary>
	/// Overwrites the labour hire gross and withholding amounts for the payee.
	/// </summary>
	public bool SingleTouchAddPayEventEmployeeBusinessAndPersonalServicesIncomeAmounts(string employerABN, string empPayrollID, decimal empLabourHireGrossPayYTDAmount, decimal empLabourHirePAYGWTaxYTDAmount, ref string error)
	{
		var result = true; //HIGH STAKES assume succes

		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			throw new Exception("Employee not found. Add the employee details first.");
		}

		record.PayeeLabourHireGrossPayment = (double)empLabourHireGrossPayYTDAmount;
		record.PayeeTotalLabourHirePAYGWAmount = (double)empLabourHirePAYGWTaxYTDAmount;

		return result;
	}

	/// <summary>
	/// Stores the foreign employment gross, withholding and foreign tax paid, replacing any earlier
	/// values.
	/// </summary>
	public bool SingleTouchAddPayEventEmployeeForeignEmploymentIncomeAmounts(string employerABN, string empPayrollID, decimal empForeignEmploymentIncomeGrossYTDAmount, decimal empForeignEmploymentIncomePAYGWTaxYTDAmount, decimal empForeignEmploymentIncomeForeignTaxPaid, ref string error)
	{
		var result = true; //HIGH STAKES assume succes

		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			throw new Exception("Employee not found. Add the employee details first.");
		}

		record.PayeeGrossPaymentsForeignEmployment = (double)empForeignEmploymentIncomeGrossYTDAmount;
		record.PayeeTotalFEIPAYGWAmount = (double)empForeignEmploymentIncomePAYGWTaxYTDAmount;
		record.PayeeForeignEmploymentIncomeForeignTaxPaid = (double)empForeignEmploymentIncomeForeignTaxPaid;

		return result;
	}

	/// <summary>
	/// Stores the three JPDA amounts; the second parameter goes to the foreign tax field and the
	/// third to the withholding field.
	/// </summary>
	public bool SingleTouchAddPayEventEmployeeJointPetroleumDevelopmentAreaAmounts(string employerABN, string empPayrollID, decimal empJPDAForeignEmploymentIncomeGrossPayYTDAmount, decimal empJPDAForeignEmploymentIncomeForeignTaxYTDAmount, decimal empTotalFeiJpdaPAYGWTaxYTDAmount, ref string error)
	{
		var result = true; //HIGH STAKES assume succes

		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			throw new Exception("Employee not found. Add the employee details first.");
		}

		record.PayeeGrossPaymentsJPDAForeignEmployment = (double)empJPDAForeignEmploymentIncomeGrossPayYTDAmount;
		record.PayeeJPDAFEIForeignTaxPaid = (double)empJPDAForeignEmploymentIncomeForeignTaxYTDAmount;
		record.PayeeTotalFEIJPDAPAYGWAmount = (double)empTotalFeiJpdaPAYGWTaxYTDAmount;

		return result;
	}

	/// <summary>
	/// Only positive amounts are written. Zero or negative input leaves the field as it was, so
	/// this method cannot clear a lump sum set by an earlier call.
	/// </summary>
	public bool SingleTouchAddPayEventEmployeeLumpSumAmounts(string employerABN, string empPayrollID, string empLumpSum_A_Type, decimal empLumpSum_A_YTDAmount, decimal empLumpSum_B_YTDAmount, decimal empLumpSum_D_YTDAmount, decimal empLumpSum_E_YTDAmount, ref string error)
	{
		var result = true;//HIGH STAKES assume succes

		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			throw new Exception("Employee not found. Add the employee details first.");
		}

		// Lump sum A needs both a non-blank type and a positive amount. Type " " with 500 is
		// skipped entirely, and so is a valid type with 0.
		if (!String.IsNullOrWhiteSpace(empLumpSum_A_Type) && empLumpSum_A_YTDAmount > 0)
		{
			record.PayeeLumpSumPaymentAType = empLumpSum_A_Type;
			record.PayeeLumpSumPaymentA = (double)empLumpSum_A_YTDAmount;
		}
		if (empLumpSum_B_YTDAmount > 0)
		{
			record.PayeeLumpSumPaymentB = (double)empLumpSum_B_YTDAmount;
		}
		if (empLumpSum_D_YTDAmount > 0)
		{
			record.PayeeLumpSumPaymentD = (double)empLumpSum_D_YTDAmount;
		}
		if (empLumpSum_E_YTDAmount > 0)
		{
			record.PayeeLumpSumPaymentE = (double)empLumpSum_E_YTDAmount;
		}

		return result;
	}

	/// <summary>
	/// Overwrites the payee's onboarding declaration fields in one go, including the nullable
	/// declarer identifier.
	/// </summary>
	public bool SingleTouchAddPayEventEmployeeOnboarding(string employerABN, string empPayrollID, string empEmploymentTypeCode, string empResidencyStatus, bool empTaxFreeThresholdClaimed, bool empSeniorAustralianTaxOffsetClaimed, bool empZoneRebateClaimed, bool empOverseasForcesRebateClaimed, bool empSpecialRebateClaimed, decimal empTaxOffsetDownwardVariationAmount, bool empHigherEducationLoanProgramIndicator, bool empTradeSupportLoanIndicator, bool empStudentLoanIndicator, string? empDeclarerIdentifier, DateTime empDeclarationDate, bool empDeclarationAcceptanceIndicator, ref string error)
	{
		var result = true;//HIGH STAKES assume succes

		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			throw new Exception("Employee not found. Add the employee details first.");
		}

		record.PayeeEmploymentTypeCode = empEmploymentTypeCode;
		record.PayeeResidencyStatus = empResidencyStatus;
		record.PayeeTaxFreeThresholdClaimed = empTaxFreeThresholdClaimed;
		record.PayeeSeniorAustralianTaxOffsetClaimed = empSeniorAustralianTaxOffsetClaimed;
		record.PayeeZoneRebateClaimed = empZoneRebateClaimed;
		record.PayeeOverseasForcesRebateClaimed = empOverseasForcesRebateClaimed;
		record.PayeeSpecialRebateClaimed = empSpecialRebateClaimed;
		record.PayeeTaxOffsetDownwardVariationAmount = (double)empTaxOffsetDownwardVariationAmount;
		record.PayeeHELPIndicator = empHigherEducationLoanProgramIndicator;
		record.PayeeTradeSupportLoanIndicator = empTradeSupportLoanIndicator;
		record.PayeeStudentLoanIndicator = empStudentLoanIndicator;
		record.PayeeDeclarerIdentifier = empDeclarerIdentifier;
		record.PayeeDeclarationDate = empDeclarationDate;
		record.PayeeDeclarationAcceptanceIndicator = empDeclarationAcceptanceIndicator;

		return result;
	}

	public bool SingleTouchAddPayEventEmployeeTerminationPayment(string employerABN, string empPayrollID, string ETPCode, DateTime empETPPaymentDate, decimal empETPTaxFreeComponentYTDAmount, decimal empETPTaxableComponentYTDAmount, decimal empTotalEtpPAYGWTaxYTDAmount, ref string error)
	{
		var result = true;//HIGH STAKES assume success

		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			throw new Exception("Employee not found. Add the employee details first.");
		}

		// The duplicate key is the code and payment date together, so the same code on a different
		// payment date adds a second item.
		if (record.ETPItems.Find(x => x.ETPCode == ETPCode && x.PayeeETPPaymentDate == empETPPaymentDate) != null)
		{
			throw new Exception(String.Format("ItemAlreadyExistsInList {0}, {1}, {2}", $"EmployeeETP", $"{ETPCode}", $"{empPayrollID}"));
		}

		record.ETPItems.Add(new ETPItem()
		{
			ETPCode = ETPCode,
			PayeeETPPaymentDate = empETPPaymentDate,
			PayeeTerminationPaymentTaxFreeComponent = (double)empETPTaxFreeComponentYTDAmount,
			PayeeTerminationTaxableComponent = (double)empETPTaxableComponentYTDAmount,
			PayeeTotalETPPAYGWAmount = (double)empTotalEtpPAYGWTaxYTDAmount,
		});

		return result;
	}

	/// <summary>
	/// Replaces the payee's voluntary agreement gross and withholding amounts.
	/// </summary>
	public bool SingleTouchAddPayEventEmployeeVoluntaryAgreementAmounts(string employerABN, string empPayrollID, decimal empVoluntaryAgreementGrossPayYTDAmount, decimal empVoluntaryAgreementPAYGWTaxYTDAmount, ref string error)
	{
		var result = true; //HIGH STAKES assume succes

		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			throw new Exception("Employee not found. Add the employee details first.");
		}

		record.PayeeVoluntaryAgreementGrossPayment = (double)empVoluntaryAgreementGrossPayYTDAmount;
		record.PayeeVoluntaryAgreementPAYGWAmount = (double)empVoluntaryAgreementPAYGWTaxYTDAmount;

		return result;
	}

	/// <summary>
	/// These two fields also feed GetGrossPay and GetTax, so setting them changes the event totals.
	/// </summary>
	public bool SingleTouchAddPayEventEmployeeWorkingHolidayMakerAmounts(string employerABN, string empPayrollID, decimal empWorkingHolidayMakerGrossPayYTDAmount, decimal empWorkingHolidayMakerPAYGWTaxYTDAmount, ref string error)
	{
		var result = true; //HIGH STAKES assume succes

		var record = EventRecords.Find(x => x.PayeePayrollID == empPayrollID);
		if (record == null)
		{
			throw new Exception("Employee not found. Add the employee details first.");
		}

		record.PayeeWorkingHolidayMakerGrossPayment = (double)empWorkingHolidayMakerGrossPayYTDAmount;
		record.PayeeWorkingHolidayMakerPAYGWAmount = (double)empWorkingHolidayMakerPAYGWTaxYTDAmount;

		return result;
	}

	/// <summary>
	/// Copies only the header fields into a new event. EventRecords starts empty from the
	/// constructor, and ErrorList, CompanyID and RecordID keep their defaults.
	/// </summary>
	static public STPEventViewModel CopyShallow(STPEventViewModel s)
	{
		return new STPEventViewModel()
		{
			OrgABN = s.OrgABN,
			OrgName = s.OrgName,
			BranchID = s.BranchID,
			BMSID = s.BMSID,
			ProductID = s.ProductID,
			PayrollGroupID = s.PayrollGroupID,
			EventDate = s.EventDate,
			PaymentDate = s.PaymentDate,
			PayrollTrxID = s.PayrollTrxID,
			IsUpdate = s.IsUpdate,
			IsFullFileReplacement = s.IsFullFileReplacement,
			DeclarationAcceptedBy = s.DeclarationAcceptedBy,
			EmployerPeriodW1 = s.EmployerPeriodW1,
			EmployerPeriodW2 = s.EmployerPeriodW2
		};
	}

	/// <summary>
	/// Builds a header-only event with no payees. declarationIsAccepted is not stored anywhere;
	/// only the name of the person who accepted is kept.
	/// </summary>
	static public STPEventViewModel CreatePayEvent(string employerABN, string employerName, string branchID, string bmsID, string productID, string payrollGroupID, decimal w1PeriodAmount, decimal w2PeriodAmount, DateTime eventDate, DateTime paymentDate, string payrollTrxID, bool isUpdate, bool isFullFileReplacement, bool declarationIsAccepted, string declarationAcceptedBy)
	{
		return new STPEventViewModel()
		{
			OrgABN = employerABN,
			OrgName = employerName,
			BranchID = branchID,
			BMSID = bmsID,
			ProductID = productID,
			PayrollGroupID = payrollGroupID,
			EventDate = eventDate,
			PaymentDate = paymentDate,
			PayrollTrxID = payrollTrxID,
			IsUpdate = isUpdate,
			IsFullFileReplacement = isFullFileReplacement,
			DeclarationAcceptedBy = declarationAcceptedBy,
			EmployerPeriodW1 = w1PeriodAmount,
			EmployerPeriodW2 = w2PeriodAmount
		};
	}

	/// <summary>
	/// Use data extract and user selection to make a single pay event. 
	/// During the event creation, all employers employees are added, 
	/// along with their pay, ytd, allowance, deduction, lumpsum, and other payment details.
	/// </summary>
	/// <param name="org"></param>
	/// <param name="employer"></param>
	/// <param name="startDateTime"></param>
	/// <param name="finishDateTime"></param>
	/// <param name="isUpdate"></param>
	/// <returns></returns>
	static public STPEventViewModel CreatePayEvent(Contractor employer, Organisation org, decimal w1PeriodAmount, decimal w2PeriodAmount, DateTime payPeriodEnd, DateTime paymentDate, bool isUpdate, bool isReplacement, string acceptedBy)
	{
		// .Value throws when the employer has no ABN. The "#" format prints the number with no
		// grouping separators or decimals.
		string? employerABN = employer.ABN.Value.ToString("#");
		string? employerBusinessName = employer.BusinessName;
		string branchID = "1";
		// The BMS ID depends on the organisation code and the payment date, and it also becomes
		// part of the transaction ID.
		string bmsID = employer.GetBmsId(org.Code, paymentDate);

		string productID = "940809"; //Standard 
		string payrollGroupID = "Weekly";

		var payPeriodString = payPeriodEnd.ToString("yyyyMMdd");

		// Shape: code_abn_1_bms_id_periodEnd, with the period end written as yyyyMMdd, so one
		// employer and period always gives the same base ID.
		string payrollTrxID = $"{org.Code}_{employerABN}_{branchID}_{bmsID}_{employer.Id}_{payPeriodString}";
		// Update events get the current local time to the minute appended, so they differ from the
		// original ID. Two updates made within the same minute still share an ID.
		if (isUpdate)
		{
			payrollTrxID += $"_update{DateTime.Now:yyyyMMddHHmm}";
		}

		// Keeps the current local clock value but marks its kind as Unspecified, so later
		// conversions do not apply a time zone shift.
		var eventDate = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified);

		// The declaration flag is always passed as true here.
		return CreatePayEvent(employerABN, employerBusinessName, branchID,
								bmsID, productID, payrollGroupID,
								w1PeriodAmount, w2PeriodAmount,
								eventDate, paymentDate, payrollTrxID,
								isUpdate, isReplacement,
								true, acceptedBy);
	}

	/// <summary>
	/// Make a well formated explanation of an exception with stacktrace
	/// </summary>
	/// <param name="ex"></param>
	/// <param name="callingMethod"></param>
	/// <param name="callingFilePath"></param>
	/// <param name="callingFileLineNumber"></param>
	/// <returns></returns>
	static public string GetExceptionDetails(Exception ex,
				[System.Runtime.CompilerServices.CallerMemberName] string callingMethod = "",
				[System.Runtime.CompilerServices.CallerFilePath] string callingFilePath = "",
				[System.Runtime.CompilerServices.CallerLineNumber] int callingFileLineNumber = 0)
	{
		// Caller attributes fill in the method name, file path and line number of the caller at
		// compile time, unless the caller passes them explicitly.
		var msg = ex.Message;
		var type = ex.GetType().FullName;
		var src = ex.Source;
		var stack = ex.StackTrace;
		var targetSiteName = ex.TargetSite.Name;
		var reflectedTypeName = ex.TargetSite.ReflectedType.Name;
		// Walks at most three levels of inner exceptions, joining their messages with "; ";
		// anything deeper is left out.
		var innerExceptions = "";
		if (ex.InnerException != null)
		{
			innerExceptions = ex.InnerException.Message;

			if (ex.InnerException.InnerException != null)
			{
				innerExceptions += "; " + ex.InnerException.InnerException.Message;

				if (ex.InnerException.InnerException.InnerException != null)
				{
					innerExceptions += "; " + ex.InnerException.InnerException.InnerException.Message;

				}
			}
		}

		// Placeholder order: caller method, line and file, then message, type, source, stack,
		// target site, reflected type and inner messages.
		string details = "Exception (Method {0} Line {1} File {2}): ({3}) {4} {5} {6} {7} {8} {9}";

		return string.Format(details, callingMethod, callingFileLineNumber, callingFilePath, msg, type, src, stack, targetSiteName, reflectedTypeName, innerExceptions);
	}
}
