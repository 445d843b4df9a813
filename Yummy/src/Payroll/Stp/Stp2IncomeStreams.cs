/*
 * Holds one payee income stream for an STP2 pay event: fixed decimal amounts plus lists of leave,
 * allowance, salary sacrifice, lump sum and termination items. The Add methods append items with a
 * fixed or caller-given type code, and GetGrossPay folds the amounts and lists into one figure.
 * Stp2EventPayer in Stp2Report sums that figure, and PAYGWAmount plus termination withholding,
 * across every stream of every payee.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;

namespace Yummy.Payroll.Stp;

/// <summary>
/// Several lists and decimals that together make up one stream; the item classes below carry only
/// the values the totals read plus their type codes.
/// </summary>
public class Stp2IncomeStream
{
	// Bunch of interesting bits for STP2

	public List<Stp2PaidLeaveItem> PaidLeave { get; set; } = new List<Stp2PaidLeaveItem>();
	public List<Stp2AllowanceItem> PayeeAllowances { get; set; } = new List<Stp2AllowanceItem>();
	public string IncomeStreamTypeCode { get; set; }
	public string IncomeStreamCountryCode { get; set; }
	public List<Stp2SalarySacrificeItem> SalarySacrifice { get; set; } = new List<Stp2SalarySacrificeItem>();
	public List<Stp2LumpSumItem> LumpSumPayments { get; set; } = new List<Stp2LumpSumItem>();
	public List<Stp2TerminationPaymentItem> TerminationPayments { get; set; } = new List<Stp2TerminationPaymentItem>();
	/// <summary>
	/// PAYGWAmount is left out of GetGrossPay; Stp2EventPayer.GetTax adds it to the termination
	/// withholding instead.
	/// </summary>
	public decimal PAYGWAmount { get; set; }
	public decimal ForeignTaxPaidAmount { get; set; }
	public decimal ExemptForeignIncomeAmount { get; set; }
	public decimal GrossAmount { get; set; }
	public decimal OvertimeAmount { get; set; }
	public decimal BonusesandCommissionsAmount { get; set; }
	public decimal DirectorsFeesAmount { get; set; }
	public decimal CDEPAmount { get; set; }	

	// Use these to added paid leave, allowences and salary sacrifice amounts

	public void AddAllowance(string allowanceType, string allowanceDescription, decimal allowanceYTDAmount)
	{
		// Each call appends a new item, so two calls with the same type give two entries and
		// GetGrossPay counts both amounts.
		PayeeAllowances.Add(new Stp2AllowanceItem() { Type = allowanceType, AllowanceDescription = allowanceDescription, Amount = allowanceYTDAmount });
	}
	public void AddSalSacSuper(decimal amount)
	{
		// Salary sacrifice is always stored with type "S", and GetGrossPay subtracts it rather
		// than adding it.
		SalarySacrifice.Add(new Stp2SalarySacrificeItem() { Type = "S", Amount = amount });
	}
	public void AddPaidLeaveTypeO(decimal amount)
	{
		// The AddPaidLeaveType methods differ only in the single-letter code stored; repeated
		// calls for one code keep separate items, all added into gross pay.
		PaidLeave.Add(new Stp2PaidLeaveItem() { Type = "O", Amount = amount });
	}
	public void AddPaidLeaveTypeU(decimal amount)
	{
		PaidLeave.Add(new Stp2PaidLeaveItem() { Type = "U", Amount = amount });
	}
	public void AddPaidLeaveTypeC(decimal amount)
	{
		PaidLeave.Add(new Stp2PaidLeaveItem() { Type = "C", Amount = amount });
	}
	public void AddPaidLeaveTypeW(decimal amount)
	{
		PaidLeave.Add(new Stp2PaidLeaveItem() { Type = "W", Amount = amount });
	}
	public void AddPaidLeaveTypeP(decimal amount)
	{
		PaidLeave.Add(new Stp2PaidLeaveItem() { Type = "P", Amount = amount });
	}
	public void AddPaidLeaveTypeA(decimal amount)
	{
		PaidLeave.Add(new Stp2PaidLeaveItem() { Type = "A", Amount = amount });
	}
	
	public decimal GetGrossPay()
	{
		// Gross pay adds every stream amount, leave and allowance, then takes salary sacrifice
		// off. Termination payments count their taxable and tax-free components, not their
		// withheld amount. For example, 1000 gross, 200 leave and 50 sacrifice gives 1150.
		return GrossAmount + OvertimeAmount + BonusesandCommissionsAmount + DirectorsFeesAmount + CDEPAmount +
			PaidLeave.Sum(x => x.Amount) + PayeeAllowances.Sum(x => x.Amount) - SalarySacrifice.Sum(x => x.Amount) +
			LumpSumPayments.Sum(x => x.Amount) + TerminationPayments.Sum(x => x.PayeeTerminationTaxableComponent + x.PayeeTerminationPaymentTaxFreeComponent);
	}
}

public class Stp2PaidLeaveItem
{
	public decimal Amount { get; set; }
	public string Type { get; set; }
}

public class Stp2AllowanceItem
{
	public decimal Amount { get; set; }
	public string AllowanceDescription { get; set; }
	public string Type { get; set; }
}

public class Stp2SalarySacrificeItem
{
	public decimal Amount { get; set; }
	public string Type { get; set; }
}

public class Stp2LumpSumItem
{
	public decimal Amount { get; set; }
	/// <summary>
	/// Nullable, and not read by GetGrossPay, which uses only Amount.
	/// </summary>
	public decimal? LumpSum_E_FinancialYear { get; set; }
	public string Type { get; set; }
}

/// <summary>
/// The taxable and tax-free components are the only fields of this item that GetGrossPay reads.
/// </summary>
public class Stp2TerminationPaymentItem
{
	public string ETPCode { get; set; }
	public DateTime PayeeETPPaymentDate { get; set; }
	/// <summary>
	/// The tax-free and taxable components add into gross pay, while PayeeTotalETPPAYGWAmount adds
	/// into Stp2EventPayer.GetTax.
	/// </summary>
	public decimal PayeeTerminationPaymentTaxFreeComponent { get; set; }
	public decimal PayeeTerminationTaxableComponent { get; set; }
	public decimal PayeeTotalETPPAYGWAmount { get; set; }
}

public class Stp2DeductionItem
{
	public string Type { get; set; }
	public decimal Amount { get; set; }
}

public class Stp2SuperEntitlementsItem
{
	public string Type { get; set; }
	public decimal Amount { get; set; }
}

public class Stp2ReportableFringeBenefitsItem
{
	public string Type { get; set; }
	public decimal Amount { get; set; }
}
