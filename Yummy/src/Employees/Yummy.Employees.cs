/*
 * Defines an employee-photo upload operation that protobuf can serialize and that can be wrapped
 * in an envelope, a data object holding an employee's personal, payroll and sensitive details, and
 * two bindable rent report records. The employee object is filled once through its constructor;
 * its setters are private, so afterwards only its own members can change it, and
 * HideEverythingSensitive is the member that does so, by clearing contact, address, tax file
 * number, bank and super fields. ValidateATOInfo runs a fixed list of field checks and collects
 * every failure message, and ToSummary projects the object onto EmployeeSummary.
 */
using ProtoBuf;
using Yummy.Types;

namespace Yummy.Employees;

/// <summary>
/// ImplicitFields.AllFields serializes every field, including the backing fields of the
/// auto-properties, and SkipConstructor means deserialization does not call the constructor.
/// Implicit field numbers follow the alphabetical order of field names, so adding or renaming a
/// field can shift the numbers of existing data.
/// </summary>
[ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
public class UploadEmployeePhotoOperation : IYummyOperation
{
	public Guid Id { get; set; }

	public int EmployeeId { get; set; }

	public byte[] Blob { get; set; }

	public ImageSize Size { get; set; }

	public UploadEmployeePhotoOperation(Guid id, int employeeId, byte[] blob, ImageSize size)
	{
		this.Id = id;
		Blob = blob;
		this.EmployeeId = employeeId;
		this.Size = size;
	}

	/// <summary>
	/// Passes a new Guid to Envelope.Create on every call, separate from this operation's own Id,
	/// so enveloping the same operation twice gives the same Id with two different Guids.
	/// </summary>
	public IEnvelope Envelop(string orgCode, string username, string stationName) =>
		Envelope<UploadEmployeePhotoOperation>.Create(this, orgCode, username, stationName, Guid.NewGuid());
}

public class OrgEmployeeDto
{
	public long? WorkerId { get; private set; }

	public int? EmployeeId { get; private set; }

	public string? Title { get; private set; }

	public string? FirstName { get; private set; }

	public string? LastName { get; private set; }

	public string? KnownAs { get; private set; }

	public string? Nationality { get; private set; }

	public DateTime? DateOfBirth { get; private set; }

	public string? Gender { get; private set; }

	public int? ContractorId { get; private set; }

	public string? ContractorName { get; private set; }

	public int? RecruiterId { get; private set; }

	public string? RecruiterName { get; private set; }

	public bool IsActive { get; private set; }

	public string? AccessCard { get; private set; }

	public string? PhoneMobile { get; private set; }

	public string? Email { get; private set; }

	public string? AddrHomeStreet { get; private set; }

	public string? AddrHomeSuburb { get; private set; }

	public string? AddrHomeState { get; private set; }

	public string? AddrHomePostcode { get; private set; }

	public string? AddrHomeCountry { get; private set; }
	// end of base employee info


	// start of employee ATO info
	public int? EmploymentBasis { get; private set; }  //type is ANESAEmploymentBasis
	public int? ClassificationLevel { get; private set; }
	public decimal? PayRateHourly { get; private set; }
	public decimal? HoursPerWeek { get; private set; }
	public bool Overtime { get; private set; }
	public bool PieceRateEnabled { get; private set; }
	public bool ToilEnabled { get; private set; }
	public bool FlexEnabled { get; private set; }
	public int? MainJob { get; private set; }
	public string? Activities { get; private set; }  //comma separated list of allowed activities or empty if all allowed
	public bool ActivityLock { get; private set; }
	public string? PayrollId { get; private set; }
	// end of employee ATO info

	// start of employee sensitive info
	public decimal? TaxFileNumber { get; private set; }
	public string? TaxType { get; private set; }
	public string? PassportNumber { get; private set; }
	public string? DriversLicense { get; private set; }
	public DateTime? VisaExpiry { get; private set; }

	/// <summary>
	/// Compares TaxType exactly and case-sensitively, so null, "WHM" or any other value returns
	/// false.
	/// </summary>
	public bool IsWorkingHolidayVisa()
	{
		return TaxType == "whm";  //see Payroll.cs PayrollTaxType
	}

	public string? BankName { get; private set; }
	public string? BankAccountName { get; private set; }
	public string? BankBSB { get; private set; }
	public string? BankAccountNumber { get; private set; }
	public string? SuperFundName { get; private set; }
	public string? SuperFundUSI { get; private set; }
	public string? SuperFundMemberNumber { get; private set; }
	public string? Notes { get; private set; }
	// end of employee sensitive info

	// start of meta info
	public DateTimeOffset? Created { get; private set; }
	public string? Creator { get; private set; }
	public DateTimeOffset? Modified { get; private set; }
	public string? Modifier { get; private set; }
	public DateTime? StartDate { get; private set; }
	public DateTime? LastWorked { get; private set; }
	public DateTime? CessationDate { get; private set; }
	// end of meta info

	public OrgEmployeeDto(
		long? workerId,
		int? employeeId,
		string? title,
		string? firstName,
		string? lastName,
		string? knownAs,
		string? nationality,
		DateTime? dateOfBirth,
		string? gender,
		int? contractorId,
		string? contractorName,
		int? recruiterId,
		string? recruiterName,
		bool isActive,
		string? accessCard,
		string? phoneMobile,
		string? email,
		string? addrHomeStreet,
		string? addrHomeSuburb,
		string? addrHomeState,
		string? addrHomePostcode,
		string? addrHomeCountry,

		int? employmentBasis,
		decimal? payRateHourly,
		int? mainJob,
		string? activities,
		bool activityLock,
		bool overtime,

		decimal? taxFileNumber,
		string? taxType,
		string? passportNumber,
		string? driversLicense,
		DateTime? visaExpiry,
		string? bankName,
		string? bankAccountName,
		string? bankBSB,
		string? bankAccountNumber,
		string? superFundName,
		string? superFundUSI,
		string? superFundMemberNumber,
		string? notes,
		DateTimeOffset? created,
		string? creator,
		DateTimeOffset? modified,
		string? modifier,
		DateTime? startDate,
		DateTime? lastWorked,

		string? payrollId,
		int? classificationLevel,
		DateTime? cessationDate,
		decimal? hoursPerWeek,
		bool pieceRateEnabled = false,
		bool toilEnabled = false,
		bool flexEnabled = false)
	{
		this.WorkerId = workerId;
		this.EmployeeId = employeeId;
		this.Title = title;
		this.FirstName = firstName;
		this.LastName = lastName;
		this.KnownAs = knownAs;
		this.Nationality = nationality;
		this.DateOfBirth = dateOfBirth;
		this.Gender = gender;
		this.ContractorId = contractorId;
		this.ContractorName = contractorName;
		this.RecruiterId = recruiterId;
		this.RecruiterName = recruiterName;
		this.IsActive = isActive;
		this.AccessCard = accessCard;
		this.PhoneMobile = phoneMobile;
		this.Email = email;
		this.AddrHomeStreet = addrHomeStreet;
		this.AddrHomeSuburb = addrHomeSuburb;
		this.AddrHomeState = addrHomeState;
		this.AddrHomePostcode = addrHomePostcode;
		this.AddrHomeCountry = addrHomeCountry;

		EmploymentBasis = employmentBasis;
		ClassificationLevel = classificationLevel;
		PayRateHourly = payRateHourly;
		HoursPerWeek = hoursPerWeek;
		PieceRateEnabled = pieceRateEnabled;
		ToilEnabled = toilEnabled;
		FlexEnabled = flexEnabled;
		MainJob = mainJob;
		Activities = activities;
		ActivityLock = activityLock;
		Overtime = overtime;

		this.PayrollId = payrollId;
		this.TaxFileNumber = taxFileNumber;
		this.TaxType = taxType;
		this.PassportNumber = passportNumber;
		this.DriversLicense = driversLicense;
		this.VisaExpiry = visaExpiry;
		this.BankName = bankName;
		this.BankAccountName = bankAccountName;
		// A five-character BSB gets one leading zero to reach six, for example "12345" becomes
		// "012345". Null, or any other length, is stored unchanged.
		this.BankBSB = (bankBSB?.Length == 5) ? bankBSB.PadLeft(6, '0') : bankBSB;
		this.BankAccountNumber = bankAccountNumber;
		this.SuperFundName = superFundName;
		this.SuperFundUSI = superFundUSI;
		this.SuperFundMemberNumber = superFundMemberNumber;
		this.Notes = notes ?? ""; //Database notes column doesn't accept null.
		this.Created = created;
		this.Creator = creator;
		this.Modified = modified;
		this.Modifier = modifier;
		this.StartDate = startDate;
		this.LastWorked = lastWorked;
		this.CessationDate = cessationDate;
	}

	/// <summary>
	/// Clears title, mobile, email, home address, tax file number, bank and super fields on this
	/// instance, and the values cannot be restored from it. Names, date of birth, nationality,
	/// identity documents, visa expiry, tax type, pay fields and notes stay as they were.
	/// </summary>
	public void HideEverythingSensitive()
	{
		Title = null;
		PhoneMobile = null;
		Email = null;
		AddrHomeStreet = null;
		AddrHomeSuburb = null;
		AddrHomeState = null;
		AddrHomePostcode = null;
		AddrHomeCountry = null;
		TaxFileNumber = null;
		BankName = null;
		BankAccountName = null;
		BankBSB = null;
		BankAccountNumber = null;
		SuperFundName = null;
		SuperFundUSI = null;
		SuperFundMemberNumber = null;
	}

	/// <summary>
	/// Both name helpers pass the same three name fields to EmployeeSummary's static methods, so
	/// the naming rules live in EmployeeSummary and not here.
	/// </summary>
	public string GetDisplayName()
	{
		return EmployeeSummary.GetDisplayName(FirstName, LastName, KnownAs);
	}

	public string GetShortName()
	{
		return EmployeeSummary.GetShortName(FirstName, LastName, KnownAs);
	}

	/// <summary>
	/// Runs all ten checks on every call, even after one fails, and returns the failure messages in
	/// list order. For example, if only the email check and the tax type check fail, the result is
	/// (false, [email message, "tax type must be set"]). The decimal tax file number is cast to
	/// long, which drops any fraction. A null tax file number is passed on as null, and first and
	/// last names may be null.
	/// </summary>
	public static (bool isValid, string[] text) ValidateATOInfo(OrgEmployeeDto employee)
	{
		var validateMethods = new List<Func<OrgEmployeeDto, (bool, string)>>{ 
			(e => Employee.ValidateTFN(e.TaxFileNumber.HasValue ? (long)e.TaxFileNumber : null)),
			(e => Employee.ValidatePostcode(e.AddrHomePostcode, e.AddrHomeCountry)),
			(e => Employee.ValidateDoB(e.DateOfBirth)),
			(e => Employee.ValidateAddress(e.AddrHomeStreet)),
			(e => Employee.ValidateState(e.AddrHomeState)),
			(e => Employee.ValidateSuburb(e.AddrHomeSuburb)),
			(e => Employee.ValidateEmail(e.Email)),
			(e => Employee.ValidateName(e.FirstName, nullAllowed: true)),
			(e => Employee.ValidateName(e.LastName, nullAllowed: true)),
			(e => ValidateTaxType(e.TaxType) )
		};

		// ToList runs each check exactly once, before the failures are filtered out.
		var validateResults = validateMethods.Select(a => a(employee)).ToList();
		var validationErrors = validateResults.Where(a => a.Item1 == false).ToList();

		if (validationErrors.Count > 0)
			return (false, validationErrors.Select(a => a.Item2).ToArray());

		// Success carries an empty array rather than null, so callers can iterate the messages
		// without a null check.
		return (true, new string[] { });
	}

	/// <summary>
	/// Only null or "" fails. Any other string passes, including whitespace, and a pass returns a
	/// null message.
	/// </summary>
	public static (bool isValid, string? text) ValidateTaxType(string? taxType)
	{
		if (string.IsNullOrEmpty(taxType))
			return (false, $"tax type must be set");

		return (true, null);
	}

	/// <summary>
	/// EmployeeId and ContractorId must both be set: calling .Value on a null nullable throws
	/// InvalidOperationException. RecruiterId and WorkerId pass through as nullable values.
	/// </summary>
	public EmployeeSummary ToSummary()
	{
		return new EmployeeSummary(
			this.EmployeeId!.Value,
			this.FirstName,
			this.LastName,
			this.KnownAs,
			this.IsActive,
			this.ContractorId!.Value,
			this.RecruiterId,
			this.WorkerId
		);
	}


	/// <summary>
	/// Returns a fully populated sample instance despite its name. The access card, contact and
	/// address strings are empty, the bank account and super fields are null, Notes becomes ""
	/// through the constructor, and the timestamps come from the current clock, so two calls never
	/// give identical objects.
	/// </summary>
	public static OrgEmployeeDto CreateEmpty()
	{

		// These locals feed the pay rate, tax file number and hours-per-week arguments. Each int
		// converts implicitly to the decimal? parameter.
		int pf = 25;
		int pi = 253333;
		int pm = 38;
		return new OrgEmployeeDto(
32939293,
9999,
"Mr",
"FirstName",
"lastName",
"knownAs",
"nationality",
new DateTime(2000, 1, 1),
"M",
1,
"contractorName",
8,
"recruiterName",
true,
"",
"",
"",
"",
"",
"",
"",
"",
1, // empl basis
pf, //pay rate
3, // main job
"", // activities unrestricted
false, // activities locked
false, // overtime
pi, // TFN
"res",
"passportNumber",
"driversLicense",
DateTime.Today,
"bankName",
null,
null,
null,
null,
null,
null,
null,
DateTimeOffset.Now,
"creator",
DateTimeOffset.Now,
"modifier",
DateTime.Now,
DateTime.Now,
"4321ABC", // payroll id
2, //classificationLevel
null, //cessationDate
pm, //hoursPerWeek
true, //pieceRateEnabled
false, //toilEnabled
false //flexEnabled
		);
	}
}

/// <summary>
/// Gathers one employee's rent picture: the latest key issue and return dates, the current weekly
/// rent and a list of weekly reports. Every value is set only by the constructor.
/// </summary>
public class RentAuditReport : BindableBase
{
	public int EmployeeId { get; private set; }
	public string DisplayName { get; private set; }
	public DateTime? LatestKeyIssuedOn { get; private set; }
	public DateTime? LatestKeyReturnedOn { get; private set; }
	public List<WeeklyRentReport> WeeklyReports { get; private set; }
	public decimal CurrentWeeklyRent { get; private set; }

	public RentAuditReport(int employeeId, string displayName, DateTime? latestKeyIssuedOn, DateTime? latestKeyReturnedOn, decimal weeklyRent, List<WeeklyRentReport> weeklyReports)
	{
		this.EmployeeId = employeeId;
		this.DisplayName = displayName;
		this.LatestKeyIssuedOn = latestKeyIssuedOn;
		this.LatestKeyReturnedOn = latestKeyReturnedOn;
		this.CurrentWeeklyRent = weeklyRent;
		// Stores the caller's list reference itself, so later changes the caller makes to that
		// list show up in WeeklyReports.
		this.WeeklyReports = weeklyReports;
	}
}

/// <summary>
/// Unlike the other records, both properties have public setters, so the owing amount can be
/// changed after construction.
/// </summary>
public class RentInfoRecord : BindableBase
{
	public decimal? AmountOwing { get; set; }
	public int EmployeeId { get; set; }

	public RentInfoRecord(int employeeId, decimal? amountOwing)
	{
		AmountOwing = amountOwing;
		this.EmployeeId = employeeId;
	}
}
