/*
 * Keeps one quickly created employee row while the server assigns its number, then uploads that
 * person's photos and prints one ID card for them. ExpressViewModel builds it from details already
 * sent and starts WaitForIdAsync, which polls the employee query until a nonzero id comes back,
 * stores it in EmployeeId and sends the accepted operation. UploadPhoto waits on that same
 * EmployeeId before sending its two photo operations, and PrintCommand only enables once the id is
 * set. Printing pushes the row out through the Print stream to its subscriber, which calls
 * ToStableVM to get a fixed record for the card.
 */
using Prism.Commands;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Yummy.Central;
using Yummy.Employees;

using Yummy.Types;

namespace ZensaRix.People
{
    /// <summary>
    /// Names, contractor and recruiter are fixed at construction. Afterwards only the id, the
    /// waiting flag, print state, photo upload state and the image change.
    /// </summary>
    public class ExpressEmployeeCreatingVM : Yummy.Types.BindableBase
    {
        readonly IEmployeeQuery query;
        IMessageStream mediator;
        Organisation org;

        /// <summary>
        /// idImage is null when no photo was taken. ToStableVM passes it on as the card image.
        /// </summary>
        public ExpressEmployeeCreatingVM(IEmployeeQuery query, IMessageStream mediator, Organisation org, Guid personGuid, string firstName, string lastName, string knownAs, string contractorName, string recruiterName, BitmapImage idImage = null) 
        {
            this.query = query;
            this.mediator = mediator;
            this.org = org;
            this.CreationGuid = personGuid;
            this.firstName = firstName;
            this.lastName = lastName;
            this.knownAs = knownAs;
            this.ContractorName = contractorName;
            this.RecruiterName = recruiterName;
            this.IdCardImage = idImage;
            // The command is created last so that raise and IsWaitingForId, which refresh it,
            // always find it set.
            this.PrintCommand = new DelegateCommand(ExecutePrint, CanPrint);
        }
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
            set
            {
                this.employeeId = value;
                this.raise();
            }
        }


        public string FirstName { get { return this.firstName; } }

        public string LastName { get { return this.lastName; } }

        public string KnownAs { get { return this.knownAs; } }

        public bool IsActive { get; private set; }

        public DateTime? DateOfBirth { get; private set; }

        public string ContractorName { get; private set; }

        public string RecruiterName { get; private set; }

        public bool IsWaitingForId {
            get { return this.isWaitingForId;  }
            set {
                this.isWaitingForId = value;
                this.OnPropertyChanged(nameof(IsWaitingForId));
                // IdDisplay is raised too because its text depends on the waiting flag.
                this.OnPropertyChanged(nameof(IdDisplay));
                this.PrintCommand.RaiseCanExecuteChanged();
            }
        }
        public bool IdImageReady {  get; set; }
        /// <summary>
        /// The waiting state wins over the id: waiting with id 42 gives "waiting...", not waiting
        /// with no id gives "[new]", not waiting with id 42 gives "42".
        /// </summary>
        public string IdDisplay { get
            {
                if (isWaitingForId) 
                    return "waiting...";
                if (!employeeId.HasValue)
                    return "[new]";
                return employeeId.ToString();
            }
        }

        public string DisplayName => EmployeeSummary.GetDisplayName(FirstName, LastName, KnownAs);
        public string EmployerName => EmployeeSummary.GetEmployerName(ContractorName, RecruiterName);


        public bool Printed {
            get => this.printed;
            private set
            {
                this.printed = value;
                this.OnPropertyChanged(nameof(Printed));
            }
        }

        public bool PhotoIsUploading {
            get { return this.photoIsUploading; }
            private set
            {
                this.photoIsUploading = value;
                this.OnPropertyChanged(nameof(PhotoIsUploading));
            }
        }

        public bool PhotoIsUploaded { get {return  this.photoIsUploaded; }
            private set
            {
                this.photoIsUploaded = value;
                this.OnPropertyChanged(nameof(PhotoIsUploaded));
            }
        }

        /// <summary>
        /// Emits this row each time it is printed. Print exposes it as an observable only, so
        /// subscribers cannot push values into it.
        /// </summary>
        readonly Subject<ExpressEmployeeCreatingVM> printSubject = new Subject<ExpressEmployeeCreatingVM>();
        public IObservable<ExpressEmployeeCreatingVM> Print => this.printSubject.AsObservable();
        public DelegateCommand PrintCommand { get; private set; }
        /// <summary>
        /// Subscribers get the row first; then Printed is set and the command refreshed, so
        /// CanPrint turns false and a row prints once.
        /// </summary>
        void ExecutePrint()
        {
            this.printSubject.OnNext(this);
            this.Printed = true;
            this.PrintCommand.RaiseCanExecuteChanged();
        }
        bool CanPrint()
        {
            return (this.employeeId != null && Printed == false);
        }

        #endregion Props

        /// <summary>
        /// Each pass waits a second before asking. A null or 0 id counts as not yet assigned, and
        /// any exception from the query or the send is caught so the loop tries again. The method
        /// therefore returns only after an id is stored and the accepted operation has gone out.
        /// </summary>
        public async Task WaitForIdAsync(ExpressEmployeeCreatedEvent msg)
        {
            this.IsWaitingForId = true;    
            while(true)
            {
                try
                {
                    await Task.Delay(1000);
                    var workerId = await this.query.GetPersonIdAsync(msg.Id);
                    if(workerId != null && workerId != 0)
                    {
                        this.EmployeeId = workerId;
                        var op = msg.Accept(workerId.Value);
                        // Send update!
                        await this.mediator.SendAsync(op);
                        break;
                    }
                } catch (Exception ex) { }
            }
            this.IsWaitingForId = false;
            return;
        }

        /// <summary>
        /// Polls every half second until WaitForIdAsync has stored an id. There is no timeout, so
        /// without an id it keeps waiting.
        /// </summary>
        public async Task UploadPhoto(byte[] hdBytes, byte[] faceBytes)
        {
            do
            {
                await Task.Delay(500);
            } while (EmployeeId == null);

            // The uploaded flag is reset before uploading starts, so a second upload never shows
            // an earlier success.
            this.PhotoIsUploaded = false;
            this.PhotoIsUploading = true;

            var photoOp = new UploadEmployeePhotoOperation(
                Guid.NewGuid(),
                EmployeeId.Value,
                hdBytes,
                ImageSize.HD);
            var idOp = new UploadEmployeePhotoOperation(
                Guid.NewGuid(),
                EmployeeId.Value,
                faceBytes,
                ImageSize.Face
            );
            bool uploadWasSuccess = false;
            try
            {
                // The HD photo goes first and the face photo second; the second is sent even when
                // the first reports failure. Either failure or any exception leaves
                // PhotoIsUploaded false.
                ResultMessage r1 = await mediator.SendAsync(photoOp);
                ResultMessage r2 = await mediator.SendAsync(idOp);
                uploadWasSuccess = r1.Success && r2.Success;
            }
            catch (Exception ex)
            {
                uploadWasSuccess = false;
            }

            this.PhotoIsUploading = false;
            this.PhotoIsUploaded = uploadWasSuccess;
        }


        #region Fields

        #region Primary fields

        int? employeeId;

        string firstName;
        string lastName;

        string knownAs;


        bool isWaitingForId;
        bool printed;

        bool photoIsUploading;
        bool photoIsUploaded;

        #endregion

        #region Derived fields

        #endregion

        #endregion

        #region Misc members

        /// <summary>
        /// Refreshes every displayed property, including ones that never change after construction,
        /// so one call updates the whole row.
        /// </summary>
        void raise()
        {
            this.OnPropertyChanged(nameof(CreationGuid));
            this.OnPropertyChanged(nameof(EmployeeId));
            this.OnPropertyChanged(nameof(FirstName));
            this.OnPropertyChanged(nameof(LastName));
            this.OnPropertyChanged(nameof(KnownAs));
            this.OnPropertyChanged(nameof(IsActive));
            this.OnPropertyChanged(nameof(DateOfBirth));
            this.OnPropertyChanged(nameof(IdDisplay));
            this.OnPropertyChanged(nameof(IsWaitingForId));
            this.PrintCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Throws until an id is assigned. printIdCard is the caller, and it is only reached
        /// through PrintCommand, whose CanPrint already requires the id. The organisation name is
        /// copied from org here.
        /// </summary>
        public ExpressEmployeeVM ToStableVM()
        {
            if(this.EmployeeId == null)
                throw new InvalidOperationException("Wait for an ID");

            return new ExpressEmployeeVM((int)this.EmployeeId,
                                         this.firstName, this.lastName, this.knownAs,
                                         this.ContractorName, this.RecruiterName, 
                                         this.org.Name,
                                         this.IdCardImage);
        }


        #endregion Misc members
    }
}
