/*
 * Holds one employee's superannuation contribution and personal details, tidying the strings as
 * they come in. Validate gathers readable error messages and an overall pass flag by way of the
 * Employee checks, fund rules and format rules. FixInvalidDetails overwrites failing or empty
 * values with fixed values, the contractor's business address and the given default fund.
 * HideEverythingSensitive nulls identity and contact fields, and both other methods call string
 * methods on fields it nulls, so it must run after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Yummy.Contractors;
using Yummy.Employees;

namespace Yummy.Payroll
{
	/// <summary>
	/// This is a snapshot on one month's Super Guarantee contributions for one employee at one employer (contractor).
	/// This should encapsulate the data needed to:
	/// 1) create a return for the ATO Super Guarantee contributions, or, more importantly,
	/// 2) to create a new YSF account for a new employee AND roll them over into YSF, along with existing balance and new contributions.
	/// </summary>
	public class EmployeeSuperRecord
	{
		/// <summary>
		/// Most strings are trimmed and null becomes "", but Gender, EmployerID, Email and Phone
		/// are kept exactly as given.
		/// </summary>
		public EmployeeSuperRecord(int employeeId, System.DateTime firstPaymentDate, System.DateTime lastPaymentDate, System.DateTime periodStartDate, System.DateTime periodEndDate, decimal superAmount,
																string title, string firstName, string lastName, string knownAs, string gender, System.DateTime dateOfBirth, string taxFileNumber,
																string addrHomeStreet, string addrHomeSuburb, string addrHomeState, string addrHomeCountry, string addrHomePostcode,
																string superFundName, string superFundMemberNumber, string fundIdentifier, string employerId,
																int contractorId, string contractorName, string email, string phone)
		{
			EmployeeId = employeeId;
			FirstPaymentDate = firstPaymentDate;
			LastPaymentDate = lastPaymentDate;
			PeriodStartDate = periodStartDate;
			PeriodEndDate = periodEndDate;
			SuperAmount = superAmount;
			Title = title == null ? "" : title.Trim();
			FirstName = firstName == null ? "" : firstName.Trim();
			LastName = lastName == null ? "" : lastName.Trim();
			KnownAs = knownAs == null ? "" : knownAs.Trim();
			Gender = gender;
			DateOfBirth = dateOfBirth;
			TaxFileNumber = taxFileNumber == null ? "" : taxFileNumber.Trim();
			AddrHomeStreet = addrHomeStreet == null ? "" : addrHomeStreet.Trim();
			AddrHomeSuburb = addrHomeSuburb == null ? "" : addrHomeSuburb.Trim();
			AddrHomeState = addrHomeState == null ? "" : addrHomeState.Trim();
			// Blank becomes "AU" and any value starting with "au" in any case becomes "AU", so
			// "Australia" gives "AU"; others are only trimmed.
			AddrHomeCountry = string.IsNullOrWhiteSpace(addrHomeCountry) ? "AU" : (addrHomeCountry.ToLower().StartsWith("au") ? "AU" : addrHomeCountry.Trim());
			AddrHomePostcode = addrHomePostcode == null ? "" : addrHomePostcode.Trim();
			SuperFundName = superFundName == null ? "" : superFundName.Trim();
			SuperFundMemberNumber = superFundMemberNumber == null ? "" : superFundMemberNumber.Trim();
			FundIdentifier = fundIdentifier == null ? "" : fundIdentifier.Trim();
			EmployerID = employerId;
			ContractorId = contractorId;
			ContractorName = contractorName == null ? "" : contractorName.Trim();
			Email = email;
			Phone = phone;
		}
		public int EmployeeId { get; private set; }
		public DateTime FirstPaymentDate { get; private set; }
		public DateTime LastPaymentDate { get; private set; }
		public DateTime PeriodStartDate { get; private set; }
		public DateTime PeriodEndDate { get; private set; }
		public decimal SuperAmount { get; private set; }
		public string Title { get; private set; }
		public string FirstName { get; private set; }
		public string LastName { get; private set; }
		public string KnownAs { get; private set; }
		public string Gender { get; private set; }
		public DateTime DateOfBirth { get; private set; }
		public string TaxFileNumber { get; private set; }
		public string AddrHomeStreet { get; private set; }
		public string AddrHomeSuburb { get; private set; }
		public string AddrHomeState { get; private set; }
		public string AddrHomeCountry { get; private set; }
		public string AddrHomePostcode { get; private set; }
		public string SuperFundName { get; private set; }
		public string SuperFundMemberNumber { get; private set; }
		public string FundIdentifier { get; private set; }
		public string EmployerID { get; private set; }
		public int ContractorId { get; private set; }
		public string ContractorName { get; private set; }
		public string Email { get; private set; }
		public string Phone { get; private set; }

		/// <summary>
		/// Returns true only when every check passes, plus the text of each failure.
		/// </summary>
		public (bool pass, string[]) Validate(string defaultFundName, string defaultFundId)
		{
			var errors = new List<string>();
			var tfnPass = Employee.ValidateTFN(TaxFileNumber);
			if (!string.IsNullOrEmpty(tfnPass.Description)) { errors.Add(tfnPass.Description); }
			var dobPass = Employee.ValidateDoB(DateOfBirth);
			if (!string.IsNullOrEmpty(dobPass.Description)) { errors.Add(dobPass.Description); }
			var countryPostCode = Employee.ValidatePostcode(AddrHomePostcode, AddrHomeCountry);
			if (!string.IsNullOrEmpty(countryPostCode.Description)) { errors.Add(countryPostCode.Description); }
			// suncorp wants REAL member ID numbers, NOT the bsb/account number they use for their structure at the ATO
			// so there is a possibility that this might be false
			var noDefaultFund = true;
			// The else-if chain reports at most one fund error, checking the default-fund case
			// before the missing-field cases.
			if (SuperFundName == defaultFundName && FundIdentifier == defaultFundId && string.IsNullOrEmpty(SuperFundMemberNumber)) { noDefaultFund = false; errors.Add("Default fund, no member number"); }
			else if (string.IsNullOrEmpty(SuperFundName)) { noDefaultFund = false; errors.Add("Missing fund"); }
			else if (string.IsNullOrEmpty(FundIdentifier)) { noDefaultFund = false; errors.Add("Missing fund USI"); }
			else if (string.IsNullOrEmpty(SuperFundMemberNumber)) { noDefaultFund = false; errors.Add("Missing fund member number"); }
			var titleAndCountryValid = true;
			if (Title.EndsWith(".")) { titleAndCountryValid = false; errors.Add("Bad title"); }
			// A country that is not a two-letter code fails with the message "Hit fix.".
			if (AddrHomeCountry.Length != 2) { titleAndCountryValid = false; errors.Add("Hit fix."); }

			return (tfnPass.IsValid && dobPass.IsValid && countryPostCode.IsValid && noDefaultFund && titleAndCountryValid, errors.ToArray());
		}

		/// <summary>
		/// Changes the record in place; run Validate again afterwards to see what still fails.
		/// </summary>
		public void FixInvalidDetails(Contractor farm, string defaultFundName, string defaultFundId)
		{
			// there are lots of spotty validation errors, workaround until data is fixed
			if (!Employee.ValidateTFN(TaxFileNumber).IsValid) { TaxFileNumber = "111111111"; }
			if (!Employee.ValidateDoB(DateOfBirth).IsValid) { DateOfBirth = new DateTime(2000, 1, 1); }
			// The contractor's numeric postcode is padded to four digits, so 810 becomes "0810"; a
			// null postcode leaves this null.
			if (!Employee.ValidatePostcode(AddrHomePostcode, AddrHomeCountry).IsValid) { AddrHomePostcode = farm.BusinessPostcode?.ToString("0000"); }
			// Empty address parts are filled from the contractor's business address.
			if (string.IsNullOrWhiteSpace(AddrHomeStreet)) { AddrHomeStreet = farm.BusinessStreet; }
			if (string.IsNullOrWhiteSpace(AddrHomeSuburb)) { AddrHomeSuburb = farm.BusinessCity; }
			if (string.IsNullOrWhiteSpace(AddrHomeState)) { AddrHomeState = farm.BusinessState; }
			if (string.IsNullOrWhiteSpace(AddrHomeCountry)) { AddrHomeCountry = "AU"; }
			if (AddrHomeCountry.ToUpper().StartsWith("AU")) { AddrHomeCountry = "AU"; }
			// The checks run in order on the updated value, and none of the codes they set matches
			// a later prefix, so "Victoria" ends as "VIC" and "Northern Territory" ends as "NT".
			if (AddrHomeState.ToUpper().StartsWith("Q")) { AddrHomeState = "QLD"; }
			if (AddrHomeState.ToUpper().StartsWith("NT") || AddrHomeState.ToUpper().StartsWith("NORTH")) { AddrHomeState = "NT"; }
			if (AddrHomeState.ToUpper().StartsWith("W")) { AddrHomeState = "WA"; }
			if (AddrHomeState.ToUpper().StartsWith("S")) { AddrHomeState = "SA"; }
			if (AddrHomeState.ToUpper().StartsWith("T")) { AddrHomeState = "TAS"; }
			if (AddrHomeState.ToUpper().StartsWith("V")) { AddrHomeState = "VIC"; }
			if (AddrHomeState.ToUpper().StartsWith("A")) { AddrHomeState = "ACT"; }
			// Excluding "NT" keeps the territory set just above from being turned into "NSW",
			// while "New South Wales" becomes "NSW".
			if (AddrHomeState.ToUpper().StartsWith("N") && AddrHomeState != "NT") { AddrHomeState = "NSW"; }
			// TrimEnd drops every trailing dot, so "Mr.." becomes "Mr".
			if (Title.EndsWith(".")) { Title = Title.TrimEnd('.'); }
			// Only a record with no fund details at all gets the default fund; the member number
			// stays empty, so Validate then reports "Default fund, no member number".
			if (string.IsNullOrEmpty(SuperFundName) && string.IsNullOrEmpty(FundIdentifier) && string.IsNullOrEmpty(SuperFundMemberNumber))
			{
				SuperFundName = defaultFundName;
				FundIdentifier = defaultFundId;
			}
			// Removes every space, so "12 345" becomes "12345"; the fund identifier below gets the
			// same treatment.
			if (SuperFundMemberNumber.Contains(" "))
			{
				var sb = new StringBuilder();
				for (int i = 0; i < SuperFundMemberNumber.Length; i++)
				{
					if (SuperFundMemberNumber[i] != ' ') { sb.Append(SuperFundMemberNumber[i]); }
				}
				SuperFundMemberNumber = sb.ToString();
			}
			if (FundIdentifier.Contains(" "))
			{
				var sb = new StringBuilder();
				for (int i = 0; i < FundIdentifier.Length; i++)
				{
					if (FundIdentifier[i] != ' ') { sb.Append(FundIdentifier[i]); }
				}
				FundIdentifier = sb.ToString();
			}
		}

		/// <summary>
		/// This to avoid us accidentally sending a file to an employer that contains sensitive data on their employees.
		/// DO NOT SEND THIS TO FARMERS, ONLY TO SUPERFUND ADMINISTRATOR.
		/// </summary>
		public void HideEverythingSensitive()
		{
			// Names, date of birth, gender, ids, dates and the super amount are kept.
			Title = null;
			TaxFileNumber = null;
			AddrHomeStreet = null;
			AddrHomeSuburb = null;
			AddrHomeState = null;
			AddrHomeCountry = null;
			AddrHomePostcode = null;
			SuperFundName = null;
			SuperFundMemberNumber = null;
			FundIdentifier = null;
			Email = null;
			Phone = null;
		}
	}
}
