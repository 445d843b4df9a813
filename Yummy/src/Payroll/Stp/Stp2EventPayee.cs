/*
 * Builds one payee record for a pay event report: identity, address, period and tax treatment
 * fields, plus lists of income streams, deductions, super entitlements and fringe benefits.
 * FromPayg and FromPayslip take a payment summary or a payslip plus an employee record and pass
 * the mapped fields to Create. They then add one income stream chosen by tax type and attach
 * leave, allowances, child support and super amounts to that stream or to the payee. The Add
 * methods throw when an entry with the same type code already exists, so each stream code,
 * deduction type and super type appears at most once. ValidateATOInfo gathers error messages from
 * Employee validators, and FixMissingATOInfo overwrites failing fields with employer data or fixed
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Employees;
using Yummy.Contractors;

namespace Yummy.Payroll.Stp;

public class Stp2EventPayee : IStpPayeeEvent
{
	/// <summary>
	/// The lists are created here and exposed get-only, so callers can add to them but never
	/// replace or null them. On a fresh instance, the sums in GetGross and GetTax return zero.
	/// </summary>
	public Stp2EventPayee()
	{
		IncomeStreams = new List<Stp2IncomeStream>();
		PayeeDeductions = new List<Stp2DeductionItem>();
		SuperEntitlements = new List<Stp2SuperEntitlementsItem>();
		ReportableFringeBenefits = new List<Stp2ReportableFringeBenefitsItem>();
	}


	public string PayeePayrollID { get; set; }
	public string PayeeTFN { get; set; }
	public string ContractorABN { get; set; }
	public string PayeeFamilyName { get; set; }
	public string PayeeFirstName { get; set; }
	public string PayeeOtherName { get; set; }
	public DateTime? PayeeDateOfBirth { get; set; }
	public DateTime? PayeeCommencementDate { get; set; }
	public DateTime? PayeeCessationDate { get; set; }
	public string PayeeAddressLine1 { get; set; }
	public string PayeeAddressLine2 { get; set; }
	public string PayeeSuburb { get; set; }
	public string PayeeState { get; set; }
	public string PayeePostcode { get; set; }
	public string PayeeCountry { get; set; }
	public string PayeeEmail { get; set; }
	public string PayeePhone { get; set; }
	public DateTime? PeriodStartDate { get; set; }
	public DateTime? PeriodEndDate { get; set; }
	public bool? FinalEventIndicator { get; set; }
	public bool? HasJobKeeper { get; set; }
	public string PreviousPayeePayrollID { get; set; }
	public string EmploymentBasisCode { get; set; }
	public string CessationTypeCode { get; set; }
	public string TaxTreatmentCode { get; set; }
	public decimal TaxOffsetAmount { get; set; }
	/// <summary>
	/// Holds at most one stream per IncomeStreamTypeCode, which the private AddIncome enforces.
	/// AddTerminationPayment needs exactly one stream here.
	/// </summary>
	public List<Stp2IncomeStream> IncomeStreams { get; }
	public List<Stp2DeductionItem> PayeeDeductions { get; }
	public List<Stp2SuperEntitlementsItem> SuperEntitlements { get; }
	public List<Stp2ReportableFringeBenefitsItem> ReportableFringeBenefits { get; }


	/// <summary>
	/// Sums GrossAmount over every stream and gives zero when there are none. GetGrossPay instead
	/// asks each stream to compute its own figure.
	/// </summary>
	public decimal GetGross()
	{
		return this.IncomeStreams.Sum(a => a.GrossAmount);
	}

	public decimal GetGrossPay()
	{
		return this.IncomeStreams.Sum(a => a.GetGrossPay());
	}

	/// <summary>
	/// Adds each stream's PAYGWAmount to the withholding of its termination payments. For example,
	/// a stream with 1000 withheld and two payments withholding 200 and 50 gives 1250.
	/// </summary>
	public decimal GetTax()
	{
		return this.IncomeStreams.Sum(a => a.PAYGWAmount + a.TerminationPayments.Sum(x => x.PayeeTotalETPPAYGWAmount));
	}

	/// <summary>
	/// Gives the type code of the first stream added, or null when there are no streams. Any later
	/// streams are ignored.
	/// </summary>
	public string? GetTaxTypeDescription()
	{
		return this.IncomeStreams.FirstOrDefault()?.IncomeStreamTypeCode;
	}

	/// <summary>
	/// These wrappers call AddIncome with a fixed code. Only the WHM variant passes a country code;
	/// the others pass an empty string.
	/// </summary>
	public Stp2IncomeStream AddSalaryAndWages(decimal gross, decimal paygwTax, decimal overtime = 0, decimal bonus = 0)
	{
		return this.AddIncome("SAW", gross, paygwTax, "", overtime, bonus);
	}

	public Stp2IncomeStream AddWhmWages(decimal gross, decimal paygwTax,  string visaCountryCode, decimal overtime = 0, decimal bonus = 0)
	{
		return this.AddIncome("WHM", gross, paygwTax, visaCountryCode, overtime, bonus);
	}

	public Stp2IncomeStream AddSwpWages(decimal gross, decimal paygwTax,  decimal overtime = 0, decimal bonus = 0)
	{
		return this.AddIncome("SWP", gross, paygwTax, "", overtime, bonus);
	}

	/// <summary>
	/// Builds a stream with foreign tax, exempt foreign income, director fees and CDEP set to zero,
	/// then registers it. It returns the stream so callers can attach leave and allowances, and it
	/// throws if a stream with the same code already exists.
	/// </summary>
	public Stp2IncomeStream AddIncome(string incomeStreamTypeCode, decimal gross, decimal paygwTax, string visaCountryCode = "", decimal overtime = 0, decimal bonus = 0)
	{
		var newRecord = new Stp2IncomeStream
		{
			IncomeStreamTypeCode=incomeStreamTypeCode,
			GrossAmount = gross,
			PAYGWAmount = paygwTax,

			ForeignTaxPaidAmount = 0,
			ExemptForeignIncomeAmount = 0,

			IncomeStreamCountryCode = visaCountryCode,

			OvertimeAmount = overtime,
			BonusesandCommissionsAmount = bonus,
			DirectorsFeesAmount = 0,
			CDEPAmount = 0,
		};
		this.AddIncome(newRecord);
		return newRecord;
	}

	private Stp2IncomeStream AddIncome(Stp2IncomeStream income)
	{
		// Codes are compared with exact, case-sensitive equality, so "SAW" and "saw" would both be
		// accepted. The message carries the payroll ID to identify the payee.
		if (IncomeStreams.Any(a => a.IncomeStreamTypeCode == income.IncomeStreamTypeCode))
			throw new Exception("IncomeStream " + income.IncomeStreamTypeCode + " already exists " + PayeePayrollID);

		IncomeStreams.Add(income);
		return income;
	}

	public Stp2DeductionItem AddChildSupportDeduction(decimal deductionYTDAmount)
	{
		return this.AddDeduction("D", deductionYTDAmount);
	}

	public Stp2DeductionItem AddChildSupportGarnishee(decimal deductionYTDAmount)
	{
		return this.AddDeduction("G", deductionYTDAmount);
	}

	/// <summary>
	/// At most one deduction per type; a second call with the same type throws. The amount is
	/// stored as given, and the builders below negate their values before passing them in.
	/// </summary>
	public Stp2DeductionItem AddDeduction(string deductionType, decimal deductionYTDAmount)
	{
		if (this.PayeeDeductions.Any(a => a.Type == deductionType))
			throw new Exception("Deduction type " + deductionType + " already exists " + this.PayeePayrollID);

		var newDeduction = new Stp2DeductionItem()
		{
			Type = deductionType,
			Amount = deductionYTDAmount,
		};
		this.PayeeDeductions.Add(newDeduction);

		return newDeduction;
	}

	/// <summary>
	/// Only one "L" entry is allowed. FromPayg and FromPayslip call this every time, even for a
	/// zero amount, so calling it again on their result throws.
	/// </summary>
	public void AddSuperSGLiability(decimal employerSGCYTDAmount)
	{
		if (this.SuperEntitlements.Any(a => a.Type == "L"))
			throw new Exception("SCG record already exists for " + this.PayeePayrollID);

		var newRecord = new Stp2SuperEntitlementsItem()
		{
			Type = "L",
			Amount = employerSGCYTDAmount,
		};
		this.SuperEntitlements.Add(newRecord);
	}

	/// <summary>
	/// Only one "R" entry is allowed. The builders add it only when the employer contribution is
	/// non-zero.
	/// </summary>
	public void AddSuperRESC(decimal empRESCYTDAmount)
	{
		if (this.SuperEntitlements.Any(a => a.Type == "R"))
			throw new Exception("Super RESC record already exists for " + this.PayeePayrollID);

		var newRecord = new Stp2SuperEntitlementsItem()
		{
			Type = "R",
			Amount = empRESCYTDAmount,
		};
		this.SuperEntitlements.Add(newRecord);
	}

	public void AddTerminationPayment(string etpCode, DateTime paymentDate, decimal taxFreeComponent, decimal taxableComponent, decimal totalEtpPAYGWTax)
	{
		// Single() throws when there are zero streams or more than one, so call this after exactly
		// one income stream has been added. The payment joins that stream and so counts toward
		// GetTax.
		var income = this.IncomeStreams.Single();
		var etp = new Stp2TerminationPaymentItem
		{
			ETPCode = etpCode,
			PayeeETPPaymentDate = paymentDate,
			PayeeTerminationPaymentTaxFreeComponent = taxFreeComponent,
			PayeeTerminationTaxableComponent = taxableComponent,
			PayeeTotalETPPAYGWAmount = totalEtpPAYGWTax,
		};
		income.TerminationPayments.Add(etp);
	}

	/// <summary>
	/// Sets only the scalar fields: HasJobKeeper is false, TaxOffsetAmount is zero and all lists
	/// start empty. Income, deductions and super must be added afterwards.
	/// </summary>
	public static Stp2EventPayee Create(string empPayrollID, string empTfn, string empContractorABN, string empFamilyName, string empFirstName, string empOtherNames,
		DateTime? empDateOfBirth, DateTime? empHiredDate, DateTime? empTermDate, string cessationTypeCode, string empAddressLine1, string empAddressLine2, string empSuburb, string empState, string empPostCode, string empCountry, string empEmail, string empPhone,
		DateTime? payEventStartDate, DateTime? payEventEndDate, bool payEventFinalEventIndicator,
		string employmentBasisCode, string taxTreatmentCode)
	{

		var newEvent = new Stp2EventPayee
		{
			PayeePayrollID = empPayrollID,
			PayeeTFN = empTfn,
			ContractorABN = empContractorABN,
			PayeeFamilyName = empFamilyName,
			PayeeFirstName = empFirstName,
			PayeeOtherName = empOtherNames,
			PayeeDateOfBirth = empDateOfBirth,
			PayeeCommencementDate = empHiredDate,
			PayeeCessationDate = empTermDate,
			PayeeAddressLine1 = empAddressLine1,
			PayeeAddressLine2 = empAddressLine2,
			PayeeSuburb = empSuburb,
			PayeeState = empState,
			PayeePostcode = empPostCode,
			PayeeCountry = empCountry,
			PayeeEmail = empEmail,
			PayeePhone = empPhone,
			PeriodStartDate = payEventStartDate,
			PeriodEndDate = payEventEndDate,
			FinalEventIndicator=payEventFinalEventIndicator,
			HasJobKeeper=false,

			EmploymentBasisCode = employmentBasisCode,
			CessationTypeCode = cessationTypeCode,
			TaxTreatmentCode = taxTreatmentCode,

			TaxOffsetAmount = 0,
		};

		return newEvent;
	}

	public static Stp2EventPayee FromPayg(PaymentSummaryYtd payslip, OrgEmployeeDto employee)
	{
		// This path always reports a final event; FromPayslip passes false instead.
		bool isFinalPayslip = true;
		

		var id = payslip.EmployeeId.ToString();

		// The absolute value is taken, so a stored -350 is reported as 350 withheld.
		var taxYtd = Math.Abs(payslip.TaxYtd);

		// The "#" format turns a TFN of 0 into an empty string, as it does a null one. TaxType is
		// read here before the empty check further down, so a null value throws at this point,
		// while an empty one is caught later. A tax type or employee notes containing the markers
		// replace the TFN with the fixed nine-digit value.
		var tfn = employee.TaxFileNumber?.ToString("#") ?? "";
		if (payslip.TaxType.Contains("notfn"))
			tfn = "000000000";
		if (employee.Notes.Contains("notfn") || employee.Notes.Contains("000000000"))
			tfn = "000000000";

		var familyName = employee.LastName;
		var firstName = employee.FirstName;

		// A country that does not parse falls back to "au". Parsed codes are lower-case alpha-2.
		var homeCountry = toCountryCode2(employee.AddrHomeCountry, "au");
		var homeState = toStpState(employee.AddrHomeState);

		var email = employee.Email == null ? "" : employee.Email.Trim();
		string? visacountryCode = null;
		// For the WHM tax type, the employee's nationality must parse. If it does not, the method
		// throws with the parser's message; otherwise the lower-case alpha-2 code becomes the
		// stream's country code.
		if (payslip.TaxType == "whm")
		{
			var nationality = CountryCode.Parse(employee.Nationality);
			if (!nationality.Item1)
				throw new Exception($"{employee.EmployeeId} WHM home country: {nationality.Item3}");
			visacountryCode = nationality.Item2.Alpha2Code.ToLower();
		}

		var dob = employee.DateOfBirth;
		var commDate = employee.StartDate;
		// termDate is null here, so cType is also null and this path reports no cessation date or
		// type.
		DateTime? termDate = null;
		var cType = termDate.HasValue ? "C" : null;
		var phone = employee.PhoneMobile;

		var paymentSummaryStart = payslip.PaymentStartDate;
		var paymentSummaryEnd = payslip.PaymentEndDate;

		var employmentBasisCode = payslip.EmploymentBasisCode;
		if (string.IsNullOrEmpty(payslip.TaxType))
		{
			throw new Exception($"{employee.EmployeeId} Tax Type is not set");
		}

		var taxTreatmentCode = getTaxTreatmentCode(payslip.TaxType, employee);


		var pe = Create(id, tfn, "", familyName, firstName, "",
			dob, commDate, termDate,
			cType,
			employee.AddrHomeStreet, "", employee.AddrHomeSuburb, homeState, employee.AddrHomePostcode, homeCountry, email, phone,
			paymentSummaryStart, paymentSummaryEnd, isFinalPayslip,
			employmentBasisCode, taxTreatmentCode
			);


		// PaymentSummaryYtd itself supplies the IPayCosts amounts here, while FromPayslip takes
		// them from payslip.GetYtd().
		IPayCosts payCosts = payslip;

		var gross = payCosts.StpGross;
		var overtime = payCosts.StpOvertime;


		// Exactly one stream is added. "whm" and "swp" get their own codes, and every other tax
		// type, such as "res" or "fres", becomes SAW. Bonus is always zero. In the whm case,
		// visacountryCode was set above, which the ! relies on.
		var income= payslip.TaxType switch
		{
			"whm" => pe.AddWhmWages(gross, taxYtd, visacountryCode!, overtime, 0M),
			"swp" => pe.AddSwpWages(gross, taxYtd, overtime, 0M),
			_ => pe.AddSalaryAndWages(gross, taxYtd, overtime, 0M)
		};


		{
			// Salary sacrifice is negated before it is stored, so a value of -120 is reported as
			// 120.
			if (payCosts.SuperSalarySacrifice!= 0)
			{
				var ssal = -payCosts.SuperSalarySacrifice;
				income.AddSalSacSuper(ssal);
			}

			// Each leave category is added to the stream only when it is non-zero, so zero
			// categories never appear.
			if (payCosts.StpPaidLeaveTypeO!= 0)
			{
				income.AddPaidLeaveTypeO(payCosts.StpPaidLeaveTypeO);
			}

			if (payCosts.StpPaidLeaveTypeU != 0)
			{
				income.AddPaidLeaveTypeU(payCosts.StpPaidLeaveTypeU);
			}

			if (payCosts.StpPaidLeaveTypeC != 0)
			{
				income.AddPaidLeaveTypeC(payCosts.StpPaidLeaveTypeC);
			}
			if (payCosts.StpPaidLeaveTypeW != 0)
			{
				income.AddPaidLeaveTypeW(payCosts.StpPaidLeaveTypeW);
			}
			if (payCosts.StpPaidLeaveTypeP != 0)
			{
				income.AddPaidLeaveTypeP(payCosts.StpPaidLeaveTypeP);
			}
			if (payCosts.StpPaidLeaveTypeA != 0)
			{
				income.AddPaidLeaveTypeA(payCosts.StpPaidLeaveTypeA);
			}


			// Child support amounts are negated the same way and attach to the payee rather than
			// to the stream. A second entry of the same type would throw in AddDeduction.
			if (payCosts.ChildSupportDeduction != 0)
			{
				var cs = -payCosts.ChildSupportDeduction;
				pe.AddChildSupportDeduction(cs);
			}

			if (payCosts.ChildSupportGarnishee != 0)
			{
				var cs = -payCosts.ChildSupportGarnishee;
				pe.AddChildSupportGarnishee(cs);
			}


			// Each allowance tuple is passed to the stream unchanged.
			foreach (var allowance in payCosts.GetStpAllowances())
			{
				income.AddAllowance(allowance.Item1, allowance.Item2, allowance.Item3);
			}

			// The SG liability is always added, even when zero, whereas RESC below is added only
			// when non-zero.
			pe.AddSuperSGLiability(payCosts.SuperGuarantee);

			if (payCosts.SuperEmployerContribution!= 0)
			{
				pe.AddSuperRESC(payCosts.SuperEmployerContribution);
			}
		}

		return pe;
	}


	/// <summary>
	/// Mirrors FromPayg, but for a single payslip: the final flag is false, the period comes from
	/// the pay period start and end, and amounts come from GetYtd(). A change to one builder
	/// usually needs the same change in the other.
	/// </summary>
	public static Stp2EventPayee FromPayslip(PayslipYtd payslip, OrgEmployeeDto employee)
	{
		bool isFinalPayslip = false;


		var id = payslip.EmployeeId.ToString();

		var taxYtd = Math.Abs(payslip.TaxYtd);

		var tfn = employee.TaxFileNumber?.ToString("#") ?? "";
		if (payslip.TaxType.Contains("notfn"))
			tfn = "000000000";
		if (employee.Notes.Contains("notfn") || employee.Notes.Contains("000000000"))
			tfn = "000000000";

		var familyName = employee.LastName;
		var firstName = employee.FirstName;

		var homeCountry = toCountryCode2(employee.AddrHomeCountry, "au");
		var homeState = toStpState(employee.AddrHomeState);

		var email = employee.Email == null ? "" : employee.Email.Trim();
		string? visacountryCode = null;
		if (payslip.TaxType == "whm")
		{
			var nationality = CountryCode.Parse(employee.Nationality);
			if (!nationality.Item1)
				throw new Exception($"{employee.EmployeeId} WHM home country: {nationality.Item3}");
			visacountryCode = nationality.Item2.Alpha2Code.ToLower();
		}

		var dob = employee.DateOfBirth;
		var commDate = employee.StartDate;
		DateTime? termDate = null;
		var cType = termDate.HasValue ? "C" : null;
		var phone = employee.PhoneMobile;

		var paymentSummaryStart = payslip.PayPeriodStart;
		var paymentSummaryEnd = payslip.PayPeriodEnd;

		var employmentBasisCode = payslip.EmploymentBasisCode;
		if (string.IsNullOrEmpty(payslip.TaxType))
		{
			throw new Exception($"{employee.EmployeeId} Tax Type is not set");
		}

		var taxTreatmentCode = getTaxTreatmentCode(payslip.TaxType, employee);


		var pe = Create(id, tfn, "", familyName, firstName, "",
			dob, commDate, termDate,
			cType,
			employee.AddrHomeStreet, "", employee.AddrHomeSuburb, homeState, employee.AddrHomePostcode, homeCountry, email, phone,
			paymentSummaryStart, paymentSummaryEnd, isFinalPayslip,
			employmentBasisCode, taxTreatmentCode
			);


		var payCosts =  payslip.GetYtd();

		var gross = payCosts.StpGross;
		var overtime = payCosts.StpOvertime;


		var income= payslip.TaxType switch
		{
			"whm" => pe.AddWhmWages(gross, taxYtd, visacountryCode!, overtime, 0M),
			"swp" => pe.AddSwpWages(gross, taxYtd, overtime, 0M),
			_ => pe.AddSalaryAndWages(gross, taxYtd, overtime, 0M)
		};


		{
			if (payCosts.SuperSalarySacrifice!= 0)
			{
				var ssal = -payCosts.SuperSalarySacrifice;
				income.AddSalSacSuper(ssal);
			}

			if (payCosts.StpPaidLeaveTypeO!= 0)
			{
				income.AddPaidLeaveTypeO(payCosts.StpPaidLeaveTypeO);
			}

			if (payCosts.StpPaidLeaveTypeU != 0)
			{
				income.AddPaidLeaveTypeU(payCosts.StpPaidLeaveTypeU);
			}

			if (payCosts.StpPaidLeaveTypeC != 0)
			{
				income.AddPaidLeaveTypeC(payCosts.StpPaidLeaveTypeC);
			}
			if (payCosts.StpPaidLeaveTypeW != 0)
			{
				income.AddPaidLeaveTypeW(payCosts.StpPaidLeaveTypeW);
			}
			if (payCosts.StpPaidLeaveTypeP != 0)
			{
				income.AddPaidLeaveTypeP(payCosts.StpPaidLeaveTypeP);
			}
			if (payCosts.StpPaidLeaveTypeA != 0)
			{
				income.AddPaidLeaveTypeA(payCosts.StpPaidLeaveTypeA);
			}


			if (payCosts.ChildSupportDeduction != 0)
			{
				var cs = -payCosts.ChildSupportDeduction;
				pe.AddChildSupportDeduction(cs);
			}

			if (payCosts.ChildSupportGarnishee != 0)
			{
				var cs = -payCosts.ChildSupportGarnishee;
				pe.AddChildSupportGarnishee(cs);
			}


			foreach (var allowance in payCosts.GetStpAllowances())
			{
				income.AddAllowance(allowance.Item1, allowance.Item2, allowance.Item3);
			}

			pe.AddSuperSGLiability(payCosts.SuperGuarantee);

			if (payCosts.SuperEmployerContribution!= 0)
			{
				pe.AddSuperRESC(payCosts.SuperEmployerContribution);
			}
		}

		return pe;
	}



	/// <summary>
	/// Gives the lower-case alpha-2 code when CountryCode.Parse succeeds, otherwise defaultCode.
	/// </summary>
	private static string toCountryCode2(string country, string defaultCode)
	{
		if (CountryCode.Parse(country, out var countryCode))
			return countryCode.Alpha2Code.ToLower();
		return defaultCode;
	}

	/// <summary>
	/// A null or empty state gives an empty string. A non-empty state that ParseState rejects falls
	/// back to "QLD".
	/// </summary>
	private static string toStpState(string state)
	{
		if (string.IsNullOrEmpty(state))
			return "";
		var parsedState = Yummy.Employees.Employee.ParseState(state);
		if (parsedState.Item1)
			return parsedState.Item2;
		return "QLD";
	}




	/// <summary>
	/// Assembles a six-character code as c1, c12, c34, a fixed "XX" and c5678. For example, tax
	/// type "res" with a non-zero TFN, notes containing "STSL" and "MLR2", and the employee's own
	/// TaxType also "res" gives "RTSXX2".
	/// </summary>
	private static string getTaxTreatmentCode(string taxType, OrgEmployeeDto e)
	{
		string taxTreatmentCode;

		string c1, c12, c34, c5678;

		switch (taxType)
		{
			case "res":
				// For "res", a zero TFN or a notes marker selects N here and A in the second
				// switch; otherwise R and T. The notes checks are case-sensitive.
				if (e.TaxFileNumber == 0 || e.Notes.Contains("notfn")|| e.Notes.Contains("000000000"))
					c1 = "N";
				else
					c1 = "R";
				break;
			case "fhort":
				c1 = "R";
				break;
			case "fres":
				c1 = "F";
				break;
			case "fresnotfn":
				c1 = "N";
				break;
			case "resnotfn":
				c1 = "N";
				break;
			case "resnotft":
				c1 = "R";
				break;
			case "rhort":
				c1 = "R";
				break;
			case "swp":
				c1 = "W";
				break;
			case "whm":
				c1 = "H";
				break;
			// Unrecognised tax types get R here and T in the second switch, the same as "rhort".
			default:
				c1 = "R";
				break;
		}

		switch (taxType)
		{
			case "res":
				if (e.TaxFileNumber == 0 || e.Notes.Contains("notfn") || e.Notes.Contains("000000000"))
					c12 = "A";
				else
					c12 = "T";
				break;
			case "fhort":
				c12 = "T";
				break;
			case "fres":
				c12 = "F";
				break;
			case "fresnotfn":
				c12 = "F";
				break;
			case "resnotfn":
				c12 = "A";
				break;
			case "resnotft":
				c12 = "N";
				break;
			case "rhort":
				c12 = "T";
				break;
			case "swp":
				c12 = "P";
				break;
			case "whm":
				// For whm, a TFN marker in the notes takes precedence. The unregistered-employer
				// text is matched after lower-casing the notes, so its case does not matter.
				if (e.Notes.Contains("notfn") || e.Notes.Contains("000000000"))
				{
					c12 = "F";
				}
				else if (e.Notes.ToLower().Contains("whm unregistered employer"))
				{
					c12 = "U";
				}
				else
				{
					c12 = "R";
				}
				break;
			default:
				c12 = "T";
				break;

		}

		c34 = "X";
		// This is a substring test against a space-separated string, so any taxType found inside
		// it matches, including fragments such as "es". Only then can an "STSL" note set S.
		if ("res fres resnotft".Contains(taxType))
		{
			if (e.Notes.Contains("STSL"))
				c34 = "S";
		}

		c5678 = "X";
		// This test reads the employee's own TaxType, not the taxType argument. The first MLR
		// marker found, checked in order 0 to 7, sets the digit; with no marker the digit stays X.
		if ("res resnotft".Contains(e.TaxType))
		{
			c5678 = e.Notes switch
			{
				string notes when notes.Contains("MLR0") => "0",
				string notes when notes.Contains("MLR1") => "1",
				string notes when notes.Contains("MLR2") => "2",
				string notes when notes.Contains("MLR3") => "3",
				string notes when notes.Contains("MLR4") => "4",
				string notes when notes.Contains("MLR5") => "5",
				string notes when notes.Contains("MLR6") => "6",
				string notes when notes.Contains("MLR7") => "7",
				_ => "X",
			};
		}

		taxTreatmentCode = $"{c1}{c12}{c34}XX{c5678}";
		return taxTreatmentCode;
	}



	/// <summary>
	/// A static cache of the default validators, built on the first ValidateATOInfo call and reused
	/// by all later calls.
	/// </summary>
	private static List<Func<Stp2EventPayee, (bool, string)>> defaultvalidators = null;
	public static (bool,string[]) ValidateATOInfo(Stp2EventPayee employee)
	{
		if(defaultvalidators==null)
		{
			defaultvalidators =
			[
				e => Employee.ValidateTFN(e.PayeeTFN),
				e => Employee.ValidatePostcode(e.PayeePostcode,e.PayeeCountry),
				e => Employee.ValidateDoB(e.PayeeDateOfBirth),
				e => Employee.ValidateAddress(e.PayeeAddressLine1),
				e => Employee.ValidateAddress2(e.PayeeAddressLine2),
				e => Employee.ValidateState(e.PayeeState),
				e => Employee.ValidateSuburb(e.PayeeSuburb),
				e => Employee.ValidateEmail(e.PayeeEmail),
				e => Employee.ValidateName(e.PayeeFirstName, true),
				e => Employee.ValidateName(e.PayeeFamilyName, true)
			];
		}

		// The list is copied so the WHM validator added for one payee never grows the shared
		// cache.
		var v = new List<Func<Stp2EventPayee, (bool, string)>>(defaultvalidators);
		var incomeTypeCode = employee.IncomeStreams.FirstOrDefault()?.IncomeStreamTypeCode?.ToLower();
		// The first stream's code is lower-cased before comparing, so "WHM" matches. The extra
		// validator checks that stream's country code.
		if (incomeTypeCode == "whm")
			v.Add(e => Employee.ValidateHomeCountry(employee.IncomeStreams.FirstOrDefault().IncomeStreamCountryCode, "WHM visa: "));

		// Every validator runs and all failure messages are returned, not just the first. When
		// none fail, the result is true with an empty array.
		var failed = v.Select(a => a(employee)).Where(a => a.Item1 == false).ToList();
		if(failed.Count>0)
		{
			var errs = failed.Select(a => a.Item2).ToArray();
			return (false, errs);
		}
		return (true, Array.Empty<string>());
	}

	/// <summary>
	/// Changes e in place, replacing only the fields whose validator fails. Postcode, street, state
	/// and suburb come from the employer, date of birth becomes 1 January 2000, and a failing email
	/// is cleared. AddressLine2, the names and the WHM country are not touched here, so
	/// ValidateATOInfo can still fail afterwards.
	/// </summary>
	public static void FixMissingATOInfo(Stp2EventPayee e, Contractor employer)
	{
		if (!Employee.ValidateTFN(e.PayeeTFN).Item1)
			e.PayeeTFN="111111111";
		if (!Employee.ValidatePostcode(e.PayeePostcode,e.PayeeCountry).Item1)
			e.PayeePostcode=employer.BusinessPostcode?.ToString();
		if (!Employee.ValidateDoB(e.PayeeDateOfBirth).Item1)
			e.PayeeDateOfBirth=new DateTime(2000,1,1);
		if (!Employee.ValidateAddress(e.PayeeAddressLine1).Item1)
			e.PayeeAddressLine1=employer.BusinessStreet;
		// The employer's state is passed through ParseState, and its second item is used as the
		// payee's state.
		if (!Employee.ValidateState(e.PayeeState).Item1)
			e.PayeeState=Employee.ParseState(employer.BusinessState).Item2;
		if (!Employee.ValidateSuburb(e.PayeeSuburb).Item1)
			e.PayeeSuburb=employer.BusinessCity;
		if (!Employee.ValidateEmail(e.PayeeEmail).Item1)
			e.PayeeEmail="";
	}

}
