/*
 * Manages worker-app access for one loaded employee: upgrading them to a worker, emailing a
 * registration link, or telling the user where to direct them. Load records the employee and, when
 * they have a worker id, fetches the worker info; a loadingId check drops results from loads that
 * a newer call has overtaken. The three commands share one IsWorking flag, which disables them
 * through CanExecute while a request runs. Each command also checks that an employee is loaded and
 * has a present, valid email before acting.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using Yummy.Employees;
using Yummy.Worker;
using Yummy.Types;
using Yummy.App;

namespace ZensaRix.People.Employees
{
    public class WorkerOpsViewModel : BindableBase
    {
        readonly IMessageStream mediator;
        readonly IEmployeeQuery employeeQuery;
        readonly FarmAppSettings farmApp;
        OrgEmployeeDto employee;
        /// <summary>
        /// Set only once Load accepts an employee; every command returns at once while it is null.
        /// </summary>
        int? employeeId;
        /// <summary>
        /// Id passed to the most recent Load call; an awaiting Load drops its result when this no
        /// longer matches.
        /// </summary>
        int? loadingId;
        WorkerInfo workerInfo;
        private bool sendInvite;
        private bool isWorking;
        private string message;
        /// <summary>
        /// Set by LoadLists on its first call, so later calls return at once.
        /// </summary>
        private bool loaded;

        public WorkerOpsViewModel(IMessageStream mediator, IEmployeeQuery employeeQuery, FarmAppSettings farmApp)
        {
            this.mediator = mediator;
            this.employeeQuery = employeeQuery;
            this.farmApp = farmApp;

            SendLinkCommand = new DelegateCommand(ExecuteSendLink, CanExecute);
            InviteCommand = new DelegateCommand(ExecuteInvite, CanExecute);
            UpgradeCommand = new DelegateCommand(ExecuteUpgrade, CanExecute);
        }

        /// <summary>
        /// Also notifies the three derived flags, because each of them reads WorkerInfo.
        /// </summary>
        public WorkerInfo WorkerInfo
        {
            get { return workerInfo; }
            set
            {
                workerInfo = value;
                RaisePropertyChanged();
                RaisePropertyChanged("IsWorker");
                RaisePropertyChanged("HasWorkerLogin");
                RaisePropertyChanged("WorkerAppUsernameIsNotEmail");
            }
        }
        public bool SendInvite
        {
            get { return sendInvite; }
            set
            {
                sendInvite = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Every change re-evaluates all three commands, whose CanExecute is false while this flag
        /// is set.
        /// </summary>
        public bool IsWorking
        {
            get { return isWorking; }
            set
            {
                isWorking = value;
                RaisePropertyChanged();
                raise();
            }
        }
        public bool IsWorker
        {
            get { return WorkerInfo != null; }
        }
        public bool HasWorkerLogin
        {
            get { return WorkerInfo != null && !string.IsNullOrWhiteSpace(WorkerInfo.LoginUsername); }
        }
        /// <summary>
        /// True when a worker exists and its username differs from its email, including when
        /// exactly one of the two is null.
        /// </summary>
        public bool WorkerAppUsernameIsNotEmail
        {
            get { return WorkerInfo != null && WorkerInfo.LoginUsername != WorkerInfo.LoginEmail; }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                RaisePropertyChanged();
            }
        }

        public DelegateCommand UpgradeCommand { get; private set; }
        public DelegateCommand InviteCommand { get; private set; }
        public DelegateCommand SendLinkCommand { get; private set; }

        /// <summary>
        /// Requires an email and a date of birth, checked in order, so an employee missing both
        /// sees only the email message. SendInvite is passed into the upgrade request.
        /// </summary>
        private async void ExecuteUpgrade()
        {
            if (IsWorking)
                return;

            if (!employeeId.HasValue)
                return;

            if (employee.Email == null)
            {
                Message = "EMAIL is required";
                return;
            }
            if (!employee.DateOfBirth.HasValue)
            {
                Message = "DATE OF BIRTH is required";
                return;
            }
            if (!Employee.ValidateEmail(employee.Email).Item1)
            {
                Message = "EMAIL does not look right";
                return;
            }

            Message = "upgrading...";
            // Set only after validation passes, so rejected input never disables the commands.
            IsWorking = true;

            var cmd = new UpgradeToWorkerCommand(Guid.NewGuid(), employeeId.Value, SendInvite);

            var res = await mediator.SendAsync(cmd);

            if (res.Success)
            {
                Message = "Upgraded. You should reload.";
            }
            else
            {
                Message = "problem: " + res.Message;
            }

            // Cleared once the response arrives, whatever its result.
            IsWorking = false;
        }

        private bool CanExecute()
        {
            return !IsWorking;
        }

        /// <summary>
        /// Applies the same checks as the upgrade except for the date of birth, then requests a
        /// registration email for the loaded employee.
        /// </summary>
        private async void ExecuteInvite()
        {
            if (IsWorking)
                return;

            if (!employeeId.HasValue)
                return;

            if (employee.Email == null)
            {
                Message = "EMAIL is required";
                return;
            }
            if (!Employee.ValidateEmail(employee.Email).Item1)
            {
                Message = "EMAIL does not look right";
                return;
            }

            Message = "sending email...";
            IsWorking = true;

            var cmd = new SendRegisterEmailCommand(Guid.NewGuid(), employeeId.Value);

            var res = await mediator.SendAsync(cmd);

            if (res.Success)
            {
                Message = "Email sent";
            }
            else
            {
                Message = "problem: " + res.Message;
            }

            IsWorking = false;
        }

        /// <summary>
        /// Validates like the invite, but sends no request and never sets IsWorking; it only shows
        /// where to direct the employee.
        /// </summary>
        private async void ExecuteSendLink()
        {
            if (IsWorking)
                return;

            if (!employeeId.HasValue)
                return;

            if (employee.Email == null)
            {
                Message = "EMAIL is required";
                return;
            }
            if (!Employee.ValidateEmail(employee.Email).Item1)
            {
                Message = "EMAIL does not look right";
                return;
            }

            Message = "send them to app.crewportal.example";
        }

        private async Task LoadLists()
        {
            if (loaded)
                return;

            loaded = true;
        }

        /// <summary>
        /// Clears WorkerInfo at once. Example: Load(A) is awaiting its lookup and Load(B) then sets
        /// loadingId to B; when A's lookup returns, its id no longer matches and A's result is
        /// dropped.
        /// </summary>
        public async Task Load(OrgEmployeeDto e)
        {
            loadingId = e.EmployeeId;

            WorkerInfo = null;
            // Employees without a worker id are ready at once, with no lookup, and IsWorking is
            // cleared.
            if (!e.WorkerId.HasValue)
            {
                employeeId = e.EmployeeId;
                employee = e;
                IsWorking = false;
                return;
            }

            // Disables the commands while the worker lookup runs.
            IsWorking = true;

            Message = $"Loading {e.WorkerId}";
            var result = await employeeQuery.GetWorkerInfo(e.WorkerId.Value);

            // An overtaken call returns without touching IsWorking or Message, leaving both to the
            // newer call.
            if (e.EmployeeId != loadingId)
                return;

            if (result.FailedOrNull)
            {
                Message = "load failed. " + result.Message;
                // Clearing employeeId makes every command return early until a later Load
                // succeeds.
                employeeId = null;
                employee = null;
                IsWorking = false;
                return;
            }

            // The employee is adopted only after a successful lookup. On failure, no employee is
            // loaded.
            employeeId = e.EmployeeId;
            employee = e;

            var w = result.Result;

            WorkerInfo = w;

            Message = null;
            IsWorking = false;
        }

        public void Clear()
        {
            // Resetting loadingId makes any Load still awaiting its lookup drop its result,
            // because its employee id no longer matches.
            loadingId = null;
            employeeId = null;
            employee = null;
            WorkerInfo = null;
            Message = null;
            IsWorking = false;
        }

        /// <summary>
        /// Called from the IsWorking setter so that command availability follows the flag.
        /// </summary>
        void raise()
        {
            InviteCommand.RaiseCanExecuteChanged();
            SendLinkCommand.RaiseCanExecuteChanged();
            UpgradeCommand.RaiseCanExecuteChanged();
        }
    }
}
