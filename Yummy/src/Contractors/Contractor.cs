/*
 * Holds one contractor's business, bank, super and payroll settings as a protobuf-net contract
 * whose state changes only through a few methods. Two static factories fill placeholder values and
 * differ only in the licensed flag, which also decides IsRecruiter. The gross-only options are not
 * set by any constructor. The static SetOptions pulls them from app settings by Id and marks them
 * set, and GetOptions returns false pairs until then. The BMS id comes from BmsIdMask, in an old
 * or a current text form chosen by pay date.
 */
using ProtoBuf;
using Yummy.App;


namespace Yummy.Contractors
{
    /// <summary>
    /// ImplicitFields.AllFields makes protobuf-net serialize every field, including auto-property
    /// backing fields and the private option flags, with tags assigned implicitly by field name
    /// order, so adding or renaming fields can change the wire format; SkipConstructor means
    /// deserialized instances run no constructor.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class Contractor
    {
        public int Id { get; private set; }

        public string ContractorName { get; private set; }

        public int? OwnerId { get; private set; }

        public decimal Commission { get; private set; }

        public decimal WorkCover { get; private set; }

        public bool IsInternal { get; private set; }

		public decimal? GrossWageTrigger { get; private set; }

        public string ContactName { get; private set; }

        public string ContactPhone { get; private set; }

        public long? ABN { get; private set; }

        public string? BusinessName { get; private set; }

        public string? BusinessStreet { get; private set; }

        public string? BusinessCity { get; private set; }

        public string? BusinessState { get; private set; }

        public int? BusinessPostcode { get; private set; }

        public string? BusinessPhone { get; private set; }

        public string? BusinessEmail { get; private set; }

		public string? BankLetterCode { get; private set; }

		public decimal? BankApcaNumber { get; private set; }

		public decimal? BankBSB { get; private set; }

		public string BankAccountNumber { get; private set; }

		public string? AuthPerson { get; private set; }

		public string? ClearingHouseId { get; private set; }

		public bool IgnoreSuperThreshold { get; private set; }

		public bool DelaySuper { get; private set; }

		public bool IsLicensed { get; private set; }

		public DateTimeOffset? CreatedAt { get; private set; }

		public string? Creator { get; private set; }

		public bool StpEnabled { get; private set; }

		public Guid? BmsIdMask { get; private set; }

		public string BankAccountName { get; private set; }

		public bool Archived { get; private set; }

		public DateTime? LastActive { get; private set; }

		public int? EmployerId { get; private set; }

		public decimal PayrollTax { get; private set; }
		
		/// <summary>
		/// True only when StpEnabled is set and BmsIdMask has a value; both BMS id methods throw
		/// otherwise, and their null-forgiving reads of BmsIdMask rely on this check.
		/// </summary>
		public bool IsStpReady { get { return StpEnabled ? BmsIdMask is not null : false; } }

		public bool IsRecruiter { get { return IsLicensed == false; } }

		/// <summary>
		/// These three fields are filled only by the instance SetOptions; before that both options
		/// read false and optionsSet stays false.
		/// </summary>
		private bool workcoverGrossOnly;

		private bool payrollTaxGrossOnly;

		private bool optionsSet;

		private Contractor()
		{

		}

        public Contractor(int id,
							string contractorName,
							int? ownerId,
							decimal commission,
							decimal workCover,
							bool isInternal,
							decimal? grossWageTrigger,
							string contactName,
							string contactPhone,
							long? abn,
							string? businessName,
							string? businessStreet,
							string? businessCity,
							string? businessState,
							int? businessPostcode,
							string? businessPhone,
							string? businessEmail,
							string? bankLetterCode,
							decimal? bankApcaNumber,
							decimal? bankBSB,
							string bankAccountNumber,
							string? authPerson,
							string? clearingHouseId,
							bool ignoreSuperThreshold,
							bool delaySuper,
							bool isLicensed,
							DateTimeOffset? createdAt,
							string? creator,
							bool stpEnabled,
							Guid? bmsIdMask,
							string bankAccountName,
							bool archived,
							DateTime? lastActive,
							int? employerId = null,
							decimal payrollTax = 0m)
        {
            Id = id;
            // Only the name is null-checked; other reference arguments may still be null despite
            // their non-nullable types, and the exception carries no parameter name.
            ContractorName = contractorName ?? throw new ArgumentNullException();
            OwnerId = ownerId;
            Commission = commission;
            WorkCover = workCover;
            IsInternal = isInternal;
			GrossWageTrigger = grossWageTrigger;
            ContactName = contactName;
            ContactPhone = contactPhone;
            ABN = abn;
            BusinessName = businessName;
            BusinessStreet = businessStreet;
            BusinessCity = businessCity;
            BusinessState = businessState;
            BusinessPostcode = businessPostcode;
            BusinessPhone = businessPhone;
            BusinessEmail = businessEmail;
            BankLetterCode = bankLetterCode;
            BankApcaNumber = bankApcaNumber;
            BankBSB = bankBSB;
            BankAccountNumber = bankAccountNumber;
            AuthPerson = authPerson;
            ClearingHouseId = clearingHouseId;
            IgnoreSuperThreshold = ignoreSuperThreshold;
            DelaySuper = delaySuper;
            IsLicensed = isLicensed;
            CreatedAt = createdAt;
            Creator = creator;
            StpEnabled = stpEnabled;
            BmsIdMask = bmsIdMask;
            BankAccountName = bankAccountName;
            Archived = archived;
			LastActive = lastActive;
			EmployerId = employerId;
			PayrollTax = payrollTax;
        }

		public void SetOptions(bool workcoverGrossOnly, bool payrollTaxGrossOnly)
		{
			this.workcoverGrossOnly = workcoverGrossOnly;

			this.payrollTaxGrossOnly = payrollTaxGrossOnly;

			this.optionsSet = true;
		}

		/// <summary>
		/// Returns the (workcover, payroll tax) gross-only flags; check AreOptionsSet to tell unset
		/// defaults from real false values.
		/// </summary>
		public (bool, bool) GetOptions()
		{
			return (workcoverGrossOnly, payrollTaxGrossOnly);
		}

		public bool AreOptionsSet()
		{
			return this.optionsSet;
		}

		public string GetOfficialName()
		{
			// A null, empty or whitespace BusinessName falls back to ContractorName, so
			// contractors from the empty factories return the given name.
			if(!string.IsNullOrWhiteSpace(BusinessName))
			{
				return BusinessName;
			}

			return ContractorName;
		}

		public void MakeIntoRecruiter()
		{
			IsLicensed = false;
		}

		public void MakeIntoEmployer()
		{
			IsLicensed = true;
		}

		public string GetOldBmsId(string orgCode)
		{
			if(!IsStpReady)
			{
				throw new Exception("Employer is not STP ready");
			}

			// Overwrites the first orgCode.Length characters of the 32-digit hex form with
			// orgCode, keeping the length at 32: orgCode "ab" over mask text "0123…" gives
			// "ab23…". An orgCode longer than 32 characters makes Substring throw, and a null one
			// throws too.
			var strId = BmsIdMask!.Value.ToString("N");

			var bmsId = orgCode + strId.Substring(orgCode.Length);

			// One org code and contractor Id pair gets a fixed literal instead of the derived
			// value.
			if(orgCode == "icomply.caboolture" && Id == 2)
			{
				bmsId = $"BMS_ID_PLACEHOLDER";
			}

			return bmsId;
		}

		public string GetBmsId(string orgCode, DateTime payDate)
		{
			var finalMigrationDate = new DateTime(2024, 7, 1);

			if(!IsStpReady)
			{
				throw new Exception("Employer is not STP ready");
			}

			// Pay dates strictly before the cutoff use the old overlaid form; on or after it, the
			// hyphenated Guid form "D" is returned and orgCode is ignored.
			if(payDate < finalMigrationDate)
			{
				return GetOldBmsId(orgCode);
			}
			else
			{
				return BmsIdMask!.Value.ToString("D");
			}
		}

		/// <summary>
		/// Builds a licensed contractor, so IsRecruiter is false, with zero rates, empty contact
		/// strings and business name, and a fixed early CreatedAt. It has no BMS mask, so it is not
		/// STP ready, and it takes the default employer and payroll tax; a null name throws.
		/// </summary>
		public static Contractor CreateEmpty(int id, string name)
		{
			return new Contractor(
				id,
				name,
				null,
				decimal.Zero,
				decimal.Zero,
				false,
				null,
				"",
				"",
				null,
				"",
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				false,
				false,
				true,
				new DateTime(1900, 1, 1),
				null,
				false,
				null,
				null,
				false,
				null
			);
		}

		/// <summary>
		/// Identical to CreateEmpty except that isLicensed is false, so the result is a recruiter.
		/// </summary>
		public static Contractor CreateEmptyRecruiter(int id, string name)
		{
			return new Contractor(
				id,
				name,
				null,
				decimal.Zero,
				decimal.Zero,
				false,
				null,
				"",
				"",
				null,
				"",
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				false,
				false,
				false,
				new DateTime(1900, 1, 1),
				null,
				false,
				null,
				null,
				false,
				null
			);
		}

		/// <summary>
		/// Looks up both gross-only flags by each contractor's Id and marks every contractor's
		/// options as set. A null settings object throws on the first element, and an empty
		/// sequence does nothing.
		/// </summary>
		public static void SetOptions(IEnumerable<Contractor> contractors, GlobalAppSettings settings)
		{
			foreach (var con in contractors)
			{
				con.SetOptions(settings.GetWorkcoverGrossOnly(con.Id), settings.GetPayrollTaxGrossOnly(con.Id));
			}
		}
    }
}
