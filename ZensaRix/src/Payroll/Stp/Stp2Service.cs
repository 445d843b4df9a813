/*
 * Builds payroll event payloads for a contractor from payslips or year-to-date payment summaries,
 * stores them as history records through the message stream, and submits them to a remote
 * reporting service, then polls for its verdict. Public Add, Regenerate and Update methods call a
 * private Generate method to build a Stp2EventPayer. They turn it into an StpHistory with
 * CreateFromPayload or UpdateFromPayload, send a command through the mediator, and clear the
 * record's event if the command does not succeed. Final updates can be reshaped into a whole-year
 * update by MakeMegaUpdate. Submission and response checks first sign in through the STP2Send
 * instance created by the constructor, then record the outcome as an event that is sent and
 * applied to the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Yummy.App;
using Yummy.Central;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Payroll;
using Yummy.Payroll.Stp;
using Yummy.Types;

namespace ZensaRix.Payroll.Stp
{
    /// <summary>
    /// Raises PropertyChanged through BindableBase whenever SignedInUsername is set, so a bound
    /// view can follow the sign-in state.
    /// </summary>
    public class Stp2Service : BindableBase, IStpService
    {
        //Sandbox 2020
        private readonly string ApiEndPoint; // replacement for header.ServiceProviderURL
        private const string ApiEndPointSandbox2020 = "https://sandbox-api.singletouch.com.au/api/STPEvent2020";
        private const string ApiEndPointLive2020 = "https://api.singletouch.com.au/api/STPEvent2020";
        private readonly string ApiPollEndPoint;
        private const string ApiPollEndPointSandbox = "https://sandbox-api.singletouch.com.au/api/STPEventPollResult";
        private const string ApiPollEndPointLive = "https://api.singletouch.com.au/api/STPEventPollResult";
        private readonly string ClientId;
        private const string ClientIdSandbox = "<sandbox-client-id>";
        private const string ClientIdLive = "<live-client-id>";
        /// <summary>
        /// Holds one scope string, the client id followed by " openid", built in the constructor
        /// after ClientId has been chosen.
        /// </summary>
        private readonly string[] ApiScopes;
        /// <summary>
        /// Passed with the client id and policy name to SingleTouchInit.
        /// </summary>
        private string Tenant;
        private string TenantSandbox = "singletouchsandbox";
        private string TenantLive = "singletouch";
        private string PolicySignUpSignIn = "B2C_1_singletouch";


        /// <summary>
        /// the Message Stream
        /// </summary>
        private readonly IMessageStream mediator;

        /// <summary>
        /// Created in the constructor and shared by every sign-in, send and poll call in this
        /// class.
        /// </summary>
        private STP2Send stpSender;
        private Organisation org;
        /// <summary>
        /// Name stamped on history records built here. It is separate from SignedInUsername, which
        /// comes from the remote sign-in and becomes the declaration's accepted-by value at submit
        /// time.
        /// </summary>
        private string username;
        private string stationName;
        private string appDataFolder;
        private string signedInUsername;
        //for our own purposes in the Username field of STPHistory, in case proper username is set to "auto"
        private FMSAppSettings settings;


        /// <summary>
        /// testingMode selects the sandbox or live settings, and useEmbeddedBrowser is passed to
        /// STP2Send.
        /// </summary>
        public Stp2Service(IMessageStream mediator, Organisation org, string username, string stationName, string appDataFolder, bool useEmbeddedBrowser, bool testingMode)
        {
            this.mediator = mediator;
            this.org = org;
            this.username = username;
            this.stationName = stationName;
            this.appDataFolder = appDataFolder;
            // These choices must come before ApiScopes is built, because the scope string reads
            // ClientId.
            this.ApiEndPoint = testingMode ? ApiEndPointSandbox2020 : ApiEndPointLive2020;
            this.ApiPollEndPoint = testingMode ? ApiPollEndPointSandbox : ApiPollEndPointLive;
            this.ClientId = testingMode ? ClientIdSandbox : ClientIdLive;
            this.Tenant = testingMode ? TenantSandbox : TenantLive;
            this.ApiScopes = new string[] { ClientId + " openid" };

            string msg = "";
            stpSender = new STP2Send(useEmbeddedBrowser);
            // SingleTouchInit reports problems through msg rather than through a return value. Any
            // non-empty message aborts construction with an exception, so no instance is returned
            // whose sender reported an error.
            stpSender.SingleTouchInit(appDataFolder, ApiEndPoint, ApiPollEndPoint, ApiScopes, ClientId, Tenant, PolicySignUpSignIn, ref msg);
            if (!string.IsNullOrEmpty(msg))
                throw new Exception(msg);
        }

        /// <summary>
        /// Each set raises a change notification, including the null assigned when a sign-in check
        /// fails or the user signs out.
        /// </summary>
        public string SignedInUsername
        {
            get { return signedInUsername; }
            private set
            {
                signedInUsername = value;
                OnPropertyChanged("SignedInUsername");
            }
        }

        /// <summary>
        /// Builds the payload from the payslips, creates a new history record from it, and persists
        /// it with CreateStpCommand. If generation does not succeed, the result carries its message
        /// and a null record. If the command does not succeed, the record's event is cleared and a
        /// generic failure is returned.
        /// </summary>
        public async Task<ResultMessage<StpHistory>> AddContractorPayRunAsync(Contractor employer, IEnumerable<PayslipYtd> payslips, IEnumerable<OrgEmployeeDto> employees, string acceptedBy)
        {
            // An empty payslip sequence throws ArgumentException here rather than returning a
            // failed result.
            var the1stPayslip = payslips.FirstOrDefault();
            if (the1stPayslip == null)
                throw new ArgumentException("need a payslip or two!");
            ResultMessage<Stp2EventPayer> payResult = GeneratePayload(employer, payslips, employees, false, false, acceptedBy);

            StpHistory stpRecord = null;
            if (payResult.Success)
            {
                Stp2EventPayer payEvent = (Stp2EventPayer)payResult.Result;
                stpRecord = StpHistory.CreateFromPayload(payEvent, employer, username, stationName);
                CreateStpCommand s_cmd = new CreateStpCommand(Guid.NewGuid(), stpRecord);
                bool created = (await mediator.SendAsync(s_cmd)).Success;

                if (!created)
                {
                    // Drops the generated event from the in-memory record before reporting
                    // failure, since nothing was stored for it.
                    stpRecord.SetSTPEvent(null);
                    return ResultMessage<StpHistory>.Fail("Error sending create command");
                }
            }
            return new ResultMessage<StpHistory>(payResult.Success, payResult.Message, stpRecord);
        }


        /// <summary>
        /// Rebuilds the payload of an existing record in place. isUpdate and isReplacement are
        /// mutually exclusive, and GeneratePayload uses both to pick the pay update date and run
        /// date. After a successful RegenerateStpCommand, the command's accepted event is applied
        /// to the record. If generation does not succeed, the record's event is cleared and the
        /// message is returned together with the record.
        /// </summary>
        public async Task<ResultMessage<StpHistory>> RegenerateContractorPayrunAsync(StpHistory stpRecord, Contractor employer, IEnumerable<PayslipYtd> payslips, IEnumerable<OrgEmployeeDto> employees, bool isUpdate, bool isReplacement, string acceptedBy)
        {
            if (isUpdate && isReplacement)
                throw new ArgumentOutOfRangeException("can't be an update and a replacement");
            ResultMessage<Stp2EventPayer> payResult = GeneratePayload(employer, payslips, employees, isUpdate, isReplacement, acceptedBy);
            Stp2EventPayer payEvent = null;
            if (payResult.Success)
            {
                payEvent = (Stp2EventPayer)payResult.Result;
                if (isReplacement)
                {
                    // A replacement must carry the same transaction id as the record it replaces.
                    // A mismatch returns failure before UpdateFromPayload changes the record.
                    if (stpRecord.PayrollTrxId != payEvent.PayrollTrxID)
                        return ResultMessage<StpHistory>.Fail("Bad: PayrollTrxIDs do not match");
                }
                StpHistory.UpdateFromPayload(stpRecord, payEvent, username, stationName);
                RegenerateStpCommand cmd = new RegenerateStpCommand(Guid.NewGuid(), stpRecord.Guid, stpRecord.Payload);

                bool regenerated = (await mediator.SendAsync(cmd)).Success;

                if (!regenerated)
                {
                    stpRecord.SetSTPEvent(null);
                    return ResultMessage<StpHistory>.Fail("Error sending regenerate command");
                }
                // Accepting the command at the current time produces the regenerated event. It is
                // applied with the command's payload so the record's own state matches what was
                // persisted.
                StpRegeneratedEvent @event = cmd.Accept(DateTimeOffset.Now);
                stpRecord.Apply(@event, cmd.Payload);
            }
            else
            {
                stpRecord.SetSTPEvent(null);
            }
            return new ResultMessage<StpHistory>(payResult.Success, payResult.Message, stpRecord);

        }

        /// <summary>
        /// T1 is the summed gross pay and T2 the absolute value of the summed tax. Both child
        /// support sums are negated. For example, taxes of 100 and 50 give a T2 of 150, and taxes
        /// of -100 and -50 also give 150; child support deductions of 20 and 30 give a csa of -50.
        /// The payer is created first, then one payee is added per payslip. The result carries the
        /// payer only when every payslip matched an employee and no exception was thrown.
        /// </summary>
        private ResultMessage<Stp2EventPayer> GeneratePayload(Contractor employer, IEnumerable<PayslipYtd> payslips, IEnumerable<OrgEmployeeDto> employees, bool isUpdate, bool isReplacement, string acceptedBy)
        {
            var the1stPayslip = payslips.FirstOrDefault();
            if (the1stPayslip == null)
                throw new ArgumentException("need a payslip or two!");
            string ermsg = "";
            bool ok = true;
            var now = DateTime.Now;
            // Takes the most frequent payment day among the payslips; see GetBestDate.
            var actualPaymentDate = GetBestDate(payslips.Select(a => a.PaymentDate));
            var payUpdateDate = GetPayUpdateDate(actualPaymentDate, isUpdate, now);
            // For ordinary events the run date is estimated from payslip creation times; for
            // updates it is the current time. See GetRunDate.
            var runDate = GetRunDate(payslips.Min(a => a.CreatedAt), payslips.Max(a => a.CreatedAt), the1stPayslip.PayPeriodEnd, payUpdateDate, isReplacement, isUpdate, now);
            decimal T1 = payslips.Sum(p => p.GrossPayAmount);
            decimal T2 = (Math.Abs(payslips.Sum(p => p.TaxAmount)));
            //must be negative according to specs
            decimal csa = -payslips.Sum(p => p.ChildSupportDAmount);
            decimal csm = -payslips.Sum(p => p.ChildSupportGAmount);
            var payEvent = Stp2EventPayer.CreatePayEvent(employer, org, T1, T2, csa, csm, the1stPayslip.PayPeriodEnd, payUpdateDate, runDate, isUpdate, isReplacement, acceptedBy);
            try
            {
                foreach (var payslip in payslips)
                {
                    // Employees are matched by EmployeeId. The first payslip without a match stops
                    // the loop and makes the whole payload fail, with a message naming the missing
                    // id.
                    var emp = employees.FirstOrDefault(a => a.EmployeeId == payslip.EmployeeId);
                    if (emp == null)
                    {
                        ok = false;
                        ermsg = "No employee data found for id=" + payslip.EmployeeId;
                        break;
                    }
                    var stpEmployee = Stp2EventPayee.FromPayslip(payslip, emp);
                    payEvent.AddEmployee(stpEmployee);
                    if (!ok)
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from building or adding a payee becomes a failed result carrying
                // its message instead of propagating.
                ok = false;
                ermsg = ex.Message;
            }
            return new ResultMessage<Stp2EventPayer>(ok, ermsg, ok ? payEvent : null);
        }


        /// <summary>
        /// Rebuilds an existing final update in place with fresh year-to-date amounts, keeping the
        /// record's payment date and period end. If the stored record already looks like a
        /// whole-year update, the new payload is reshaped with MakeMegaUpdate so it keeps that
        /// form. When previousBMSId is given, it overrides the payer's PreviousBMSID. The changed
        /// payload is persisted with UpdateStpEventCommand.
        /// </summary>
        public async Task<ResultMessage<StpHistory>> UpdateThisFinalEventAsync(StpHistory stpRecord, Contractor employer, IEnumerable<PaymentSummaryYtd> paygs, IEnumerable<OrgEmployeeDto> employees, string acceptedBy, string previousBMSId = null)
        {
            var the1stPayg = paygs.FirstOrDefault();
            if (the1stPayg == null)
                throw new ArgumentException("need a payg or two!");
            // The record must belong to the same contractor; a mismatch throws instead of
            // returning a failed result.
            if (employer.Id != stpRecord.ContractorId)
                throw new ArgumentException("employer ID mismatch");
            // Evaluated on the stored record before UpdateFromPayload overwrites it with the new
            // payload.
            var megaEventRequired = stpRecord.LooksMega();
            var paymentDate = stpRecord.PaymentDate;
            var periodEnd = stpRecord.PayPeriodEnd;
            ResultMessage<Stp2EventPayer> payResult = GenerateFinalUpdatePayload(employer, paygs, employees, periodEnd, paymentDate, acceptedBy);
            if (payResult.Success)
            {
                Stp2EventPayer u = (Stp2EventPayer)payResult.Result;
                if (previousBMSId != null)
                    u.PreviousBMSID = previousBMSId;
                if (megaEventRequired)
                {
                    MakeMegaUpdate(u, the1stPayg.FinancialYearStart);
                }
                StpHistory.UpdateFromPayload(stpRecord, u, username, stationName);
                UpdateStpEventCommand s_cmd = new UpdateStpEventCommand(Guid.NewGuid(), stpRecord.Guid, stpRecord.Payload, DateTimeOffset.Now);
                bool updated = (await mediator.SendAsync(s_cmd)).Success;

                if (!updated)
                {
                    stpRecord.SetSTPEvent(null);
                    return ResultMessage<StpHistory>.Fail("Error sending create command");
                }

            }
            return new ResultMessage<StpHistory>(payResult.Success, payResult.Message, stpRecord);
        }

        /// <summary>
        /// Builds a final update for one employee but stores it as a new history record. The passed
        /// record only supplies the payment date and period end and is checked for the same
        /// contractor; it is not changed here.
        /// </summary>
        public async Task<ResultMessage<StpHistory>> UpdateIndividualFinalRecordAsync(StpHistory stpRecord1, Contractor employer, PaymentSummaryYtd payg, OrgEmployeeDto employee, string acceptedBy)
        {
            if (payg == null)
                throw new ArgumentException("need a payg");
            if (employer.Id != stpRecord1.ContractorId)
                throw new ArgumentException("employer ID mismatch");
            var paymentDate = stpRecord1.PaymentDate;
            var periodEnd = stpRecord1.PayPeriodEnd;
            // The employee is passed straight to FromPayg, and any exception raised there becomes
            // a failed result.
            ResultMessage<Stp2EventPayer> payResult = GenerateIndividualFinalUpdatePayload(employer, payg, employee, periodEnd, paymentDate, acceptedBy);
            StpHistory stp;
            if (payResult.Success)
            {
                Stp2EventPayer u = (Stp2EventPayer)payResult.Result;

                stp = StpHistory.CreateFromPayload(u, employer, username, stationName);
                CreateStpCommand s_cmd = new CreateStpCommand(Guid.NewGuid(), stp);
                bool created = (await mediator.SendAsync(s_cmd)).Success;

                if (!created)
                {
                    stp.SetSTPEvent(null);
                    return ResultMessage<StpHistory>.Fail("Error sending create command");
                }
            }
            else { stp = null; }
            return new ResultMessage<StpHistory>(payResult.Success, payResult.Message, stp);
        }

        /// <summary>
        /// generates a mega final update event for all employees, probably must be shared via email...?
        /// </summary>
        public async Task<ResultMessage<StpHistory>> AddEmployerFinalUpdateAsync(Contractor employer, IEnumerable<PaymentSummaryYtd> paygs, IEnumerable<OrgEmployeeDto> employees, string acceptedBy, string previousBMSId)
        {
            // Builds a whole-year final update covering every entry in paygs and stores it with
            // CreateStpFinalUpdateCommand.
            var the1stPayg = paygs.FirstOrDefault();
            if (the1stPayg == null)
                throw new ArgumentException("need a payg or two!");
            // The financial year ends on 30 June of the year after FinancialYearStart's year. For
            // a start in July of year Y, both the period end and the payment date become 30 June
            // of Y+1.
            var fyEnd = new DateTime(the1stPayg.FinancialYearStart.Year + 1, 6, 30);
            var periodEnd = fyEnd;
            var paymentDate = fyEnd;
            ResultMessage<Stp2EventPayer> payResult = GenerateFinalUpdatePayload(employer, paygs, employees, periodEnd, paymentDate, acceptedBy);

            StpHistory stpRecord = null;
            if (payResult.Success)
            {
                Stp2EventPayer payEvent = (Stp2EventPayer)payResult.Result;
                if (previousBMSId != null)
                    payEvent.PreviousBMSID = previousBMSId;
                // Unlike UpdateThisFinalEventAsync, this method always applies the whole-year
                // layout.
                MakeMegaUpdate(payEvent, the1stPayg.FinancialYearStart);
                stpRecord = StpHistory.CreateFromPayload(payEvent, employer, username, stationName);
                CreateStpFinalUpdateCommand s_cmd = new CreateStpFinalUpdateCommand(Guid.NewGuid(), stpRecord);
                bool created = (await mediator.SendAsync(s_cmd)).Success;
                if (!created)
                {
                    stpRecord.SetSTPEvent(null);
                    return ResultMessage<StpHistory>.Fail("Error sending create command");
                }
            }
            return new ResultMessage<StpHistory>(payResult.Success, payResult.Message, stpRecord);
        }


        /// <summary>
        /// after calling this method should probably call MakeMegaUpdate on the resulting payEvent objects
        /// <paramref name="payPeriodEnd"/>
        /// <paramref name="paymentDate"/>
        /// </summary>
        private ResultMessage<Stp2EventPayer> GenerateFinalUpdatePayload(Contractor employer, IEnumerable<PaymentSummaryYtd> paygs, IEnumerable<OrgEmployeeDto> employees, DateTime payPeriodEnd, DateTime paymentDate, string acceptedBy)
        {
            // Builds an update event with all payer totals set to zero and one payee per payment
            // summary, using the period end and payment date supplied by the caller. Employees are
            // matched by EmployeeId, and the lookup result is passed to FromPayg even when no
            // match is found.
            if (paygs.FirstOrDefault() == null)
                throw new ArgumentException("need a payg or two!");
            string ermsg = "";
            bool ok = true;
            bool isUpdate = true;
            bool isReplacement = false;
            decimal T1 = 0;
            decimal T2 = 0;
            decimal csa = 0;
            decimal csm = 0;
            // Keeps the same ticks as the current local time but drops the Local kind, so the
            // value holds local clock time without being marked as Local.
            var runDate = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified);
            Stp2EventPayer payEvent = Stp2EventPayer.CreatePayEvent(employer, org, T1, T2, csa, csm, payPeriodEnd, paymentDate, runDate, isUpdate, isReplacement, acceptedBy);
            try
            {
                foreach (var payg in paygs)
                {
                    var emp = employees.FirstOrDefault(a => a.EmployeeId == payg.EmployeeId);
                    var stpEmployee = Stp2EventPayee.FromPayg(payg, emp);
                    payEvent.AddEmployee(stpEmployee);
                }
            }
            catch (Exception ex)
            {
                ok = false;
                ermsg = ex.Message;
            }
            return new ResultMessage<Stp2EventPayer>(ok, ermsg, ok ? payEvent : null);
        }


        /// <summary>
        /// generates a final update event for a single employee
        /// <paramref name="payPeriodEnd"/>
        /// <paramref name="paymentDate"/>
        /// </summary>
        private ResultMessage<Stp2EventPayer> GenerateIndividualFinalUpdatePayload(Contractor employer, PaymentSummaryYtd payg, OrgEmployeeDto e, DateTime payPeriodEnd, DateTime paymentDate, string acceptedBy)
        {
            if (payg == null)
                throw new ArgumentException("need a payg");
            string ermsg = "";
            bool ok = true;
            bool isUpdate = true;
            bool isReplacement = false;
            decimal T1 = 0;
            decimal T2 = 0;
            decimal csa = 0;
            decimal csm = 0;
            var runDate = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified);
            Stp2EventPayer payEvent = Stp2EventPayer.CreatePayEvent(employer, org, T1, T2, csa, csm, payPeriodEnd, paymentDate, runDate, isUpdate, isReplacement, acceptedBy);
            // Appends "_ind_" and the first five characters of a new GUID to the id that
            // CreatePayEvent produced. This gives each individual update its own transaction id,
            // apart from the rare case of a repeated prefix.
            payEvent.PayrollTrxID = payEvent.PayrollTrxID + "_ind_" + Guid.NewGuid().ToString().Substring(0, 5);
            try
            {
                var stpEmployee = Stp2EventPayee.FromPayg(payg, e);
                payEvent.AddEmployee(stpEmployee);
            }
            catch (Exception ex)
            {
                ok = false;
                ermsg = ex.Message;
            }
            return new ResultMessage<Stp2EventPayer>(ok, ermsg, ok ? payEvent : null);
        }

        /// <summary>
        /// call this after GenerateFinalUpdatePayload
        /// </summary>
        /// <param name="payEvent"></param>
        /// <param name="fyStart"></param>
        /// <returns></returns>
        private bool MakeMegaUpdate(Stp2EventPayer payEvent, DateTime fyStart)
        {
            //must be the start of the full financial year as per specs:
            //<PeriodStartDate format="YYYY-MM-DD" xsi:nil="true" />
            //<PeriodEndDate format="YYYY-MM-DD" xsi:nil="true" />
            var fyS = new DateTime(fyStart.Year, 7, 1);
            // Both bounds come only from fyStart's calendar year. A start in July of year Y gives
            // the range 1 July Y to 30 June Y+1.
            var fyE = new DateTime(fyStart.Year + 1, 6, 30);

            // The pay update date becomes the last day of the financial year.
            payEvent.PayUpdateDate = fyE;
            //these two are simplex, but specs require they are present for no obvious reason...
            payEvent.EmployerPeriodW1 = 0;
            payEvent.EmployerPeriodW2 = 0;
            payEvent.IsUpdate = true;//these two seem to be required for a mega update
            payEvent.IsFullFileReplacement = false; //these two seem to be required for a mega update

            // Every payee is marked final and given the full-year period, overwriting whatever
            // period FromPayg set.
            foreach (var s2ep in payEvent.EventRecords)
            {
                s2ep.FinalEventIndicator = true;
                s2ep.PeriodStartDate = fyS;
                s2ep.PeriodEndDate = fyE;
            }
            // The return value is always true, and the callers here ignore it.
            return true;
        }

        /// <summary>
        /// Checks the existing session first and calls the full SignIn only when IsSignedIn reports
        /// no session. On success, the remote username becomes SignedInUsername and the result
        /// value; otherwise SignedInUsername is cleared.
        /// </summary>
        public async Task<ResultMessage<string>> SignInAsync()
        {
            if (stpSender == null)
                return ResultMessage<string>.Fail("Something is wrong, no stpSender");
            (bool success, string result, string username) = await stpSender.IsSignedIn();
            if (!success)
                (success, result, username) = await stpSender.SignIn();

            if (!success)
            {
                SignedInUsername = null;
                return ResultMessage<string>.Fail("Failed sign in. " + result);
            }
            SignedInUsername = username;
            return ResultMessage<string>.Succeed(username, result);
        }

        /// <summary>
        /// Checks the session without attempting a sign-in, and keeps SignedInUsername in step with
        /// the answer.
        /// </summary>
        public async Task<ResultMessage<string>> IsSignedInAsync()
        {
            if (stpSender == null)
                return ResultMessage<string>.Fail("Something is wrong, no stpSender");
            (bool success, string result, string username) = await stpSender.IsSignedIn();
            if (!success)
            {
                SignedInUsername = null;
                return ResultMessage<string>.Fail("Not signed in. " + result);
            }
            SignedInUsername = username;
            return ResultMessage<string>.Succeed(username, result);
        }

        /// <summary>
        /// SignedInUsername is cleared even when sign-out reports an error. Failure is recognised
        /// only by result text that begins with "Error".
        /// </summary>
        public async Task<ResultMessage> SignOutAsync()
        {
            if (stpSender == null)
                return ResultMessage.Fail("Something is wrong, no stpSender");
            var result = await stpSender.SignOut();
            SignedInUsername = null;
            if (result.StartsWith("Error"))
                return ResultMessage.Fail(result);
            return ResultMessage.Succeed(result);
        }

        /// <summary>
        /// Signs in first, because the signed-in username becomes the declaration's accepted-by
        /// value. A record that cannot be submitted, or one holding an STPEventViewModel payload,
        /// is refused. The payer is sent alone in a one-item list. The outcome is sent through the
        /// mediator and applied to the record, either as a sent event or as a Rejected response.
        /// </summary>
        public async Task<ResultMessage> SubmitPayEventAsync(StpHistory stp)
        {
            ResultMessage<string> signIn = await SignInAsync();
            string result = signIn.Message;
            bool ok = signIn.Success;
            // Checked only after a successful sign-in, so a sign-in failure keeps its own message.
            if (ok && !stp.CanSubmit())
            {
                ok = false;
                result = "No records can be submitted in this state";
            }
            IStpPayEvent ipayevent = stp.GetSTPEvent();
            // This check runs whatever the sign-in result was, and its message replaces any
            // earlier one.
            if (ipayevent is STPEventViewModel)
            {
                ok = false;
                result = "We won't be sending old STP v1 payloads from here";
            }
            if (ok)
            {
                Yummy.Payroll.Stp.Stp2EventPayer payEvent = ipayevent as Yummy.Payroll.Stp.Stp2EventPayer;
                // A payload of any other IStpPayEvent type falls through with ok still true and
                // nothing sent.
                if (payEvent != null)
                {
                    string acceptedBy = signIn.Result;
                    ipayevent.DeclarationAcceptedBy = acceptedBy;
                    var payEvents = new List<Yummy.Payroll.Stp.Stp2EventPayer>();
                    payEvents.Add(payEvent);

                    (ok, result, _) = await stpSender.SingleTouchSendMessage(payEvents);

                    // A send that succeeds with a response containing the ABN is stored as
                    // sent and awaits polling. A failed send, or a response not containing the ABN,
                    // is stored as Rejected with the raw response.
                    bool assumeSuccess = result.Contains(stp.ABN);

                    if (ok && assumeSuccess)
                    {
                        //submit was successful but has to lodged at somepoint after now...
                        StpSentEvent msg = new StpSentEvent(Guid.NewGuid(), stp.Guid, stp.PayPeriodStart, stp.EmployerName, DateTime.Now, acceptedBy, result);
                        // The event goes through the mediator and is then applied to the in-memory
                        // record.
                        await mediator.SendAsync(msg);
                        stp.Apply(msg);
                    }
                    else
                    {
                        //immediate reject:

                        StpResponseReceivedEvent msg = new StpResponseReceivedEvent(Guid.NewGuid(), stp.Guid, stp.PayPeriodStart, stp.EmployerName, "Rejected", DateTime.Now, result);
                        await mediator.SendAsync(msg);
                        stp.Apply(msg);
                    }
                }
            }
            return new ResultMessage(ok, result);
        }

        /// <summary>
        /// After signing in, polls by ABN, accepted-by name and transaction id. "Success" maps to
        /// Accepted and "Pending" stays Pending. "Failure" maps to Rejected, with the error text as
        /// the acknowledgement and a failed result. Any other text is used as both status and
        /// acknowledgement. An empty status records nothing and returns success with an explanatory
        /// message.
        /// </summary>
        public async Task<ResultMessage> CheckResponseAsync(StpHistory stp, string registeredEmail)
        {
            ResultMessage<string> signIn = await SignInAsync();
            string result = signIn.Message;
            bool ok = signIn.Success;
            if (ok)
            {
                // An unsuccessful poll returns its error text without recording any event.
                var response = await stpSender.CheckReponse(stp.ABN, stp.AcceptedBy, stp.PayrollTrxId);
                ok = response.isSuccess;
                if (!ok)
                {
                    result = response.responseError;
                }
                else
                {

                    string ackResult = response.responseStatus;
                    if (string.IsNullOrEmpty(ackResult))
                    {
                        result = "The information provided did not match any pay events";
                    }
                    else
                    {
                        string status, acknowledgementId;
                        if (ackResult == "Success")
                        {
                            status = "Accepted";
                            acknowledgementId = ackResult;
                        }
                        else if (ackResult == "Pending")
                        {
                            status = "Pending";
                            acknowledgementId = ackResult;
                        }
                        else if (ackResult == "Failure")
                        {
                            ok = false;
                            status = "Rejected";
                            acknowledgementId = response.responseError;
                        }
                        else
                        {
                            status = ackResult;
                            acknowledgementId = ackResult;
                        }
                        // The raw status text, not the mapped status, becomes the result message.
                        result = ackResult;
                        // Sent and then applied, in the same order as in SubmitPayEventAsync.
                        StpResponseReceivedEvent msg = new StpResponseReceivedEvent(Guid.NewGuid(), stp.Guid, stp.PayPeriodStart, stp.EmployerName, status, DateTime.Now, acknowledgementId);
                        await mediator.SendAsync(msg);
                        stp.Apply(msg);

                    }
                }
            }
            return new ResultMessage(ok, result);
        }

        #region helpers

        /// <summary>
        /// gets the most repetitive date from array GroupBy day
        /// </summary>
        /// <param name="dates">array of dates to count</param>
        /// <returns></returns>
        private DateTime GetBestDate(IEnumerable<DateTime> dates)
        {
            // Groups by calendar day, ignoring the time of day, and returns the day with the most
            // entries, at midnight. With two payments on one day and one on the next, the first
            // day wins. Ties go to the day seen first, because LINQ's descending sort is stable.
            // First throws on an empty sequence; GeneratePayload rejects empty payslip sets before
            // calling this.
            return dates.GroupBy(d => d.Date).
                Select(g => new { Date = g.Key, Count = g.Count() }).OrderByDescending(a => a.Count).First().Date;
        }

        /// <summary>
        /// For an ordinary event the payment date is used unchanged. For an update, a payment in
        /// the current calendar year gives the passed-in run time. A payment in any other calendar
        /// year gives 30 June of that payment's year; for example, a payment dated last calendar
        /// year yields 30 June of last year.
        /// </summary>
        private DateTime GetPayUpdateDate(DateTime paymentDate, bool isUpdate, DateTime now)
        {
            if (isUpdate == false)
                return paymentDate;
            if (paymentDate.Year == DateTime.Today.Year) //not yet abandoned this year, use the run time...
                return now;
            if (paymentDate.Year != DateTime.Today.Year) //abandoned this year, use fy end date...
                return new DateTime(paymentDate.Year, 6, 30);
            return paymentDate;
        }

        /// <summary>
        /// If the server has been asleep, a bunch of this pay event type event may have been created, using the wrong local time as the creaded at datetimem.  we must use the correct time for the payrun date (correct time = midnight of the paymentdate day)
        /// </summary>
        /// <param name="payslipsCreatedAtMin"></param>
        /// <param name="payslipsCreatedAtMax"></param>
        /// <param name="periodEnd"></param>
        /// <param name="paymentDate"></param>
        /// <returns></returns>
        private DateTime GetRunDate(DateTime payslipsCreatedAtMin, DateTime payslipsCreatedAtMax, DateTime periodEnd, DateTime paymentDate, bool isReplacement, bool isUpdate, DateTime now)
        {
            // Updates always use the passed-in run time. Otherwise the estimate starts one day
            // before the latest payslip creation time. If that is still after the payment date, it
            // is moved back a whole number of days to just before it. Example: a latest creation
            // at 09:00 five days after a midnight payment date gives an estimate four days after
            // at 09:00. That is a gap of 4.375 days, so daysEarly is 5 and the result is 09:00 on
            // the day before the payment date.
            if (isUpdate == false)
            {
                DateTime estimateAddTime = payslipsCreatedAtMax.AddDays(-1);//asusme a bit earlier than midnight...
                int replacementNudge = isReplacement ? 0 : 0;
                if (estimateAddTime > paymentDate)
                {
                    int daysEarly = ((int)(estimateAddTime - paymentDate).TotalDays + 1);
                    estimateAddTime = estimateAddTime.AddDays(replacementNudge - daysEarly);//sanity is restored
                }
                //2 short circuits
                if (estimateAddTime > periodEnd.AddDays(30))//shortcircuit:
                {
                    // If the estimate still lands more than 30 days after the period end, it
                    // becomes 36 hours after the period end. When the period end is at midnight,
                    // that is noon of the day after next.
                    estimateAddTime = periodEnd.AddHours(36 + replacementNudge);
                }
                return estimateAddTime;
            }
            return now;
        }
        #endregion

    }
}
