/*
 * Holds the read-side shapes for employees. EmployeeSummary is a protobuf-serialized record that
 * raises change notices, and its Apply overloads fold deactivation, activation and update messages
 * into it in place. Its name and employer helpers build display text that falls back step by step
 * when parts are blank, ending at "[no name]". Small immutable holders carry per-day hours and
 * work dates, two classes hand out fixed lookup lists, and ExtendedDongaOccupancyViewModel joins
 * an employee summary, an occupancy record and a Donga into one bindable row.
 */
using System;
using System.Linq;

namespace Yummy.Employees
{
    /// <summary>
    /// Only members with a ProtoMember tag are serialized. The tag numbers, not the declaration
    /// order, define the wire layout, so changing or reusing a tag breaks reading of data already
    /// written.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class EmployeeSummary : Yummy.Types.BindableBase
    {
        private EmployeeSummary() { } // parameterless constructor for serializer

        /// <summary>
        /// Sets each tagged property directly, and no change notification is raised here.
        /// </summary>
        public EmployeeSummary(int employeeId, string firstName, string lastName, string knownAs, bool isActive, int contractorId, int? recruiterId, long? workerId)
        {
            this.EmployeeId = employeeId;
            this.FirstName = firstName;
            this.LastName = lastName;
            this.KnownAs = knownAs;
            this.IsActive = isActive;
            this.ContractorId = contractorId;
            this.RecruiterId = recruiterId;
            this.WorkerId = workerId;
        }

        [ProtoBuf.ProtoMember(2)]
        public int EmployeeId { get; private set; }

        [ProtoBuf.ProtoMember(3)]
        public string FirstName { get; private set; }

        [ProtoBuf.ProtoMember(6)]
        public string LastName { get; private set; }
        [ProtoBuf.ProtoMember(5)]
        public string KnownAs { get; private set; }

        [ProtoBuf.ProtoMember(4)]
        public bool IsActive { get; private set; }

        [ProtoBuf.ProtoMember(1)]
        public int ContractorId { get; private set; }

        [ProtoBuf.ProtoMember(7)]
        public int? RecruiterId { get; private set; }

        [ProtoBuf.ProtoMember(8)]
        public long? WorkerId { get; private set; }

        /// <summary>
        /// Computed from the name parts on every read and excluded from serialization, so it
        /// reflects any name change made by Apply.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string DisplayName
        {
            get
            {
                return GetDisplayName(this.FirstName, this.LastName, this.KnownAs);
            }
        }

        /// <summary>
        /// Like DisplayName, this is computed on each read and not serialized.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public string ShortName
        {
            get
            {
                return GetShortName(this.FirstName, this.LastName, this.KnownAs);
            }
        }

        /// <summary>
        /// Whitespace-only parts count as missing. Known-as leads, with the other parts in
        /// brackets: first A, last B and known K give "K (A B)", A and K alone give "K (A)", and B
        /// alone gives "B". Each of the eight present/absent combinations has its own branch, and
        /// all-missing falls through to "[no name]". Parts are returned as given, without trimming.
        /// </summary>
        public static string GetDisplayName(string FirstName, string LastName, string KnownAs)        
        {
            bool hasFirst = !string.IsNullOrWhiteSpace(FirstName);
            bool hasLast = !string.IsNullOrWhiteSpace(LastName);
            bool hasKnown = !string.IsNullOrWhiteSpace(KnownAs);

            if (hasFirst && hasLast && hasKnown)
            {
                return string.Format("{2} ({0} {1})", FirstName, LastName, KnownAs);
            }

            if (hasFirst && hasLast && !hasKnown)
            {
                // string.Format ignores the extra arguments, so only the indexed ones appear in
                // the result.
                return string.Format("{0} {1}", FirstName, LastName, KnownAs);
            }

            if (!hasFirst && !hasLast && hasKnown)
            {
                return string.Format("{2}", FirstName, LastName, KnownAs);
            }

            if (hasFirst && !hasLast && hasKnown)
            {
                return string.Format("{2} ({0})", FirstName, LastName, KnownAs);
            }

            if (hasFirst && !hasLast && !hasKnown)
            {
                return string.Format("{0}", FirstName, LastName, KnownAs);
            }

            if (!hasFirst && hasLast && hasKnown)
            {
                return string.Format("{2} ({1})", FirstName, LastName, KnownAs);
            }

            if (!hasFirst && hasLast && !hasKnown)
            {
                return string.Format("{1}", FirstName, LastName, KnownAs);
            }

            return string.Format("[no name]", FirstName, LastName, KnownAs);
        }

        /// <summary>
        /// Returns the first non-blank of known-as, first name and last name, in that order. For
        /// example, first A with known K gives "K", and first A alone gives "A".
        /// </summary>
        public static string GetShortName(string FirstName, string LastName, string KnownAs)      
        {
            if (!string.IsNullOrWhiteSpace(KnownAs))
            {
                return KnownAs;
            }

            if (!string.IsNullOrWhiteSpace(FirstName))
            {
                return FirstName;
            }

            if (!string.IsNullOrWhiteSpace(LastName))
            {
                return LastName;
            }

            return "[no name]";
        }

        /// <summary>
        /// Blank names count as missing. Contractor C with recruiter R gives "C (R)", only one
        /// present gives that one alone, and neither gives an empty string rather than null.
        /// </summary>
        public static string GetEmployerName(string ContractorName, string RecruiterName)
        {
            bool hasContractor = !string.IsNullOrWhiteSpace(ContractorName);
            bool hasRecruiter = !string.IsNullOrWhiteSpace(RecruiterName);

            if (!hasContractor && !hasRecruiter)
            {
                return string.Empty;
            }

            if (!hasContractor)
            {
                return RecruiterName;
            }

            if (hasRecruiter)
            {
                return ContractorName + " (" + RecruiterName + ")";
            }

            return ContractorName;
        }

        /// <summary>
        /// Looks up both ids in the same list, which enumerates it twice. When an id has no match,
        /// the null name is treated as missing by the static overload. A null list makes
        /// FirstOrDefault throw.
        /// </summary>
        public string GetEmployerName(System.Collections.Generic.IEnumerable<Yummy.Contractors.Contractor> contractors)
        {
            var contractor = contractors.FirstOrDefault(item => item.Id == this.ContractorId);
            var recruiter = contractors.FirstOrDefault(item => item.Id == this.RecruiterId);
            return GetEmployerName(contractor?.ContractorName, recruiter?.ContractorName);
        }

        /// <summary>
        /// Encodes the numeric worker id as text through Base62.ToString62, and GetWorkerId goes
        /// the other way.
        /// </summary>
        public static string GetWorkerCode(long workerId)
        {
            return Yummy.Hardware.Base62.ToString62(workerId);
        }

        /// <summary>
        /// Returns null when the summary has no WorkerId, instead of encoding a default.
        /// </summary>
        public string GetWorkerCode()
        {
            if (!this.WorkerId.HasValue)
                return null;
            return Yummy.Hardware.Base62.ToString62(this.WorkerId.Value);
        }

        /// <summary>
        /// Returns null when Int64TryParseBase62 rejects the code, so callers can tell an
        /// unparseable code from a valid id.
        /// </summary>
        public static long? GetWorkerId(string workerCode)
        {
            long workerId;
            if (Yummy.Hardware.Base62.Int64TryParseBase62(workerCode, out workerId))
            {
                return workerId;
            }

            return null;
        }

        /// <summary>
        /// Clears IsActive only when the event's EmployeeId matches this summary, but raises the
        /// IsActive change notice in every case.
        /// </summary>
        public void Apply(EmployeeDeactivatedEvent msg)
        {
            if (msg.EmployeeId == this.EmployeeId)
            {
                this.IsActive = false;
            }

            this.OnPropertyChanged("IsActive");
        }

        /// <summary>
        /// Mirrors the deactivation handler: it sets IsActive to true only on a matching id and
        /// raises the notice regardless.
        /// </summary>
        public void Apply(EmployeeActivatedEvent msg)
        {
            if (msg.EmployeeId == this.EmployeeId)
            {
                this.IsActive = true;
            }

            this.OnPropertyChanged("IsActive");
        }

        /// <summary>
        /// Copies the update only when the ids match. ContractorId keeps its old value when the
        /// incoming one is null, while RecruiterId is overwritten even with null. DisplayName is
        /// notified along with the fields because it is computed from the name parts.
        /// </summary>
        public void Apply(UpdateEmployeeDtoCommand msg)
        {
            if (msg.Employee.EmployeeId == this.EmployeeId)
            {
                this.FirstName = msg.Employee.FirstName;
                this.LastName = msg.Employee.LastName;
                this.KnownAs = msg.Employee.KnownAs;
                this.IsActive = msg.Employee.IsActive;

                if (msg.Employee.ContractorId.HasValue)
                    this.ContractorId = msg.Employee.ContractorId.Value;

                this.RecruiterId = msg.Employee.RecruiterId;

                this.OnPropertyChanged("FirstName");
                this.OnPropertyChanged("LastName");
                this.OnPropertyChanged("KnownAs");
                this.OnPropertyChanged("IsActive");
                this.OnPropertyChanged("ContractorId");
                this.OnPropertyChanged("RecruiterId");
                this.OnPropertyChanged("DisplayName");
            }
        }
    }
    /// <summary>
    /// Immutable record of the hours an employee worked on one date and the job named as main for
    /// that date.
    /// </summary>
    public class EmployeeWorkDay
    {
        public int EmployeeId { get; private set; }
        public System.DateTime WorkDate { get; private set; }
        public float HoursWorked { get; private set; }
        public string MainJob { get; private set; }

        public EmployeeWorkDay(int employeeId, System.DateTime workDate, float hoursWorked, string mainJob)
        {
            this.EmployeeId = employeeId;
            this.WorkDate = workDate;
            this.HoursWorked = hoursWorked;
            this.MainJob = mainJob;
        }

    }
    /// <summary>
    /// Immutable holder of an employee's created, start and last-worked dates, any of which may be
    /// null.
    /// </summary>
    public class EmployeeWorkInfo
    {
        public int EmployeeId { get; private set; }

        public System.DateTime? Created { get; private set; }

        public System.DateTime? StartDate { get; private set; }

        public System.DateTime? LastWorked { get; private set; }

        public EmployeeWorkInfo(int employeeId, System.DateTime? created, System.DateTime? startDate, System.DateTime? lastWorked)
        {
            this.EmployeeId = employeeId;
            this.Created = created;
            this.StartDate = startDate;
            this.LastWorked = lastWorked;
        }
    }
    public class EmploymentBasis
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }

        public EmploymentBasis(int id, string code, string description)
        {
            this.Id = id;
            this.Code = code;
            this.Description = description;
        }

        /// <summary>
        /// Builds a new list on each call, so a caller can change it without affecting others. Ids
        /// 1 to 3 map to codes C, P and F.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<EmploymentBasis> GetStandardList()
        {
            var list = new System.Collections.Generic.List<EmploymentBasis>
            {
                new EmploymentBasis(1, "C", "Casual"),
                new EmploymentBasis(2, "P", "Part Time"),
                new EmploymentBasis(3, "F", "Full Time"),
            };

            return list;
        }
    }
    public class ClassificationLevel
    {
        public int Id { get; set; }
        public string Description { get; set; }

        public ClassificationLevel(int id, string description)
        {
            this.Id = id;
            this.Description = description;
        }

        /// <summary>
        /// Returns a fresh list of five levels, ids 1 to 5, each described as "Level" followed by
        /// its id.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ClassificationLevel> GetStandardList()
        {
            var list = new System.Collections.Generic.List<ClassificationLevel>
            {
                new ClassificationLevel(1, "Level 1"),
                new ClassificationLevel(2, "Level 2"),
                new ClassificationLevel(3, "Level 3"),
                new ClassificationLevel(4, "Level 4"),
                new ClassificationLevel(5, "Level 5"),
            };

            return list;
        }
    }
    /// <summary>
    /// Flattens an employee, an occupancy record and a Donga into one row for binding. Each setter
    /// raises PropertyChanged on every assignment, even when the value is unchanged.
    /// </summary>
    public class ExtendedDongaOccupancyViewModel : Yummy.Types.BindableBase
    {
        private int dongaId;
        public int DongaId
        {
            get => dongaId;
            set
            {
                dongaId = value;
                OnPropertyChanged(nameof(DongaId));
            }
        }

        private string dongaNumber;
        public string DongaNumber
        {
            get => dongaNumber;
            set
            {
                dongaNumber = value;
                OnPropertyChanged(nameof(DongaNumber));
            }
        }

        private string displayName;
        public string DisplayName
        {
            get => displayName;
            set
            {
                displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        private int employeeId;
        public int EmployeeId
        {
            get => employeeId;
            set
            {
                employeeId = value;
                OnPropertyChanged(nameof(EmployeeId));
            }
        }

        private DateTime assignedAt;
        public DateTime AssignedAt
        {
            get => assignedAt;
            set
            {
                assignedAt = value;
                OnPropertyChanged(nameof(AssignedAt));
            }
        }

        private DateTime? keyIssuedOn;
        public DateTime? KeyIssuedOn
        {
            get => keyIssuedOn;
            set
            {
                keyIssuedOn = value;
                OnPropertyChanged(nameof(KeyIssuedOn));
            }
        }

        private DateTime? keyReturnedOn;
        public DateTime? KeyReturnedOn
        {
            get => keyReturnedOn;
            set
            {
                keyReturnedOn = value;
                OnPropertyChanged(nameof(KeyReturnedOn));
            }
        }

        private DateTime? unassignedAt;
        public DateTime? UnassignedAt
        {
            get => unassignedAt;
            set
            {
                unassignedAt = value;
                OnPropertyChanged(nameof(UnassignedAt));
            }
        }

        private bool rentalAgreementSigned;
        public bool RentalAgreementSigned
        {
            get => rentalAgreementSigned;
            set
            {
                rentalAgreementSigned = value;
                OnPropertyChanged(nameof(RentalAgreementSigned));
            }
        }

        private decimal bondRentToCollect;
        public decimal BondRentToCollect
        {
            get => bondRentToCollect;
            set
            {
                bondRentToCollect = value;
                OnPropertyChanged(nameof(BondRentToCollect));
            }
        }

        private decimal weeklyRent;
        public decimal WeeklyRent
        {
            get => weeklyRent;
            set
            {
                weeklyRent = value;
                OnPropertyChanged(nameof(WeeklyRent));
            }
        }

        private decimal? rentOwed;
        public decimal? RentOwed
        {
            get => rentOwed;
            set
            {
                rentOwed = value;
                OnPropertyChanged(nameof(RentOwed));
            }
        }

        /// <summary>
        /// The constructor does not set this, so it starts false and changes only through the
        /// setter.
        /// </summary>
        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// DongaId comes from the occupancy, not the Donga, and only DongaNumber is read from the
        /// Donga. RentOwed takes the rent argument as is, so passing null leaves it empty, while
        /// omitting it gives 0. All three objects are dereferenced, so none may be null.
        /// </summary>
        public ExtendedDongaOccupancyViewModel(EmployeeSummary employee, DongaOccupancyRecord occupancy, Donga donga, decimal? rent = 0M)
        {
            this.DongaId = occupancy.DongaId;
            this.DongaNumber = donga.DongaNumber;
            this.DisplayName = employee.DisplayName;
            this.EmployeeId = employee.EmployeeId;
            this.AssignedAt = occupancy.AssignedAt;
            this.KeyIssuedOn = occupancy.KeyIssuedOn;
            this.KeyReturnedOn = occupancy.KeyReturnedOn;
            this.UnassignedAt = occupancy.UnassignedAt;
            this.RentalAgreementSigned = occupancy.RentalAgreementSigned;
            this.BondRentToCollect = occupancy.BondRentToCollect;
            this.RentOwed = rent;
            this.WeeklyRent = occupancy.WeeklyRent;
        }

    }

    /// <summary>
    /// Immutable pair of an employee id and the last date worked, which may be null.
    /// </summary>
    public class LastWorkedInfo
    {
        public int EmployeeId { get; private set; }

        public System.DateTime? LastWorked { get; private set; }

        public LastWorkedInfo(int employeeId, System.DateTime? lastWorked)
        {
            this.EmployeeId = employeeId;
            this.LastWorked = lastWorked;
        }
    }


}
