/*
 * Holds a fixed snapshot of a worker who has a number. ExpressEmployeeCreatingVM.ToStableVM builds
 * it, and the page's print handler reads it to fill the card. Names, id and employer fields are
 * set only in the constructor. Each run of the print command pushes this object to Print
 * subscribers and then sets Printed.
 */
using Prism.Commands;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Media.Imaging;
using Yummy.Employees;
using Yummy.Types;

namespace ZensaRix.People
{
    /// <summary>
    /// Read-only snapshot of a worker who already has a number. Unlike the creating row, it can be
    /// printed any number of times.
    /// </summary>
    public class ExpressEmployeeVM : Yummy.Types.BindableBase
    {
        public ExpressEmployeeVM(int employeeId, 
            string firstName, string lastName, string knownAs,
            string contractorName, string recruiterName,
            string farmName,
            BitmapImage idImage = null, string passportNumber=null) 
        {
            this.employeeId = employeeId;
            this.firstName = firstName;
            this.lastName = lastName;
            this.knownAs = knownAs;
            // ToStableVM passes no passport number, so a snapshot made from a creating row keeps
            // null here.
            this.passportNumber = passportNumber;
            this.ContractorName = contractorName;
            this.RecruiterName = recruiterName;
            this.FarmName = farmName;
            this.IdCardImage = idImage;

            // No CanPrint is passed, so the command is always enabled. CanPrint below is not wired
            // to the command.
            this.PrintCommand = new DelegateCommand(ExecutePrint);
            this.Printed = false;
        }
        /// <summary>
        /// Never assigned in this class, so it stays Guid.Empty.
        /// </summary>
        public Guid CreationGuid { get; private set; }

        public BitmapImage IdCardImage
        {
            get; set;
        }

        #region Props

        public int? EmployeeId
        {
            get
            {
                return this.employeeId;
            }
        }


        public string FirstName { get { return this.firstName; } }

        public string LastName { get { return this.lastName; } }

        public string KnownAs { get { return this.knownAs; } }

        public bool IsActive { get; private set; }

        public DateTime? DateOfBirth { get; private set; }

        public string ContractorName { get; private set; }

        public string RecruiterName { get; private set; }

        public string PassportNumber => this.passportNumber;

        public string FarmName { get; private set; }

        public string IdDisplay
        {
            get
            {
                // This class sets the id only from the int constructor argument, so the number is
                // the value shown.
                if (employeeId == null) return "[new]";
                return employeeId.ToString();
            }
        }

        public string DisplayName => EmployeeSummary.GetDisplayName(FirstName, LastName, KnownAs);
        public string EmployerName => EmployeeSummary.GetEmployerName(ContractorName, RecruiterName);


        public bool Printed {
            get { return this.printed; }
            private set
            {
                this.printed = value;
                this.OnPropertyChanged(nameof(Printed));
            }
        }

        /// <summary>
        /// AsObservable hides OnNext from callers, so only ExecutePrint can emit on this stream.
        /// </summary>
        readonly Subject<ExpressEmployeeVM> printSubject = new Subject<ExpressEmployeeVM>();
        public IObservable<ExpressEmployeeVM> Print => this.printSubject.AsObservable();
        public DelegateCommand PrintCommand { get; private set; }
        void ExecutePrint()
        {
            // Subscribers run synchronously inside OnNext, so any card work they do finishes
            // before Printed is set.
            this.printSubject.OnNext(this);
            // Printed only records that a print happened; nothing here resets it to false, and it
            // does not block later prints.
            this.Printed = true;
        }
        bool CanPrint()
        {
            return (this.employeeId != null);
        }

        #endregion Props


        #region Fields

        #region Primary fields

        int? employeeId;

        string firstName;
        string lastName;

        string knownAs;

        
        string passportNumber;

        bool printed;


        #endregion

        #region Derived fields

        #endregion

        #endregion

    }
}
