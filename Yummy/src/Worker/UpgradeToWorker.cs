/*
 * Defines the messages for upgrading an employee to a worker: a command that, when accepted,
 * yields a WorkerUpgradedEvent carrying the same Id, EmployeeId and SendInvitation flag, plus an
 * event noting that a register email was sent. Each record wraps itself with org code, username
 * and station name through Envelope<T>.Create.
 */
using Yummy.Types;

namespace Yummy.Worker
{
    public record class RegisterEmailSentEvent(Guid Id, int EmployeeId, int EventStream = 10) : IYummyEvent
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName) =>
            Envelope<RegisterEmailSentEvent>.Create(this,orgCode,username,stationName);
    }

    public record class UpgradeToWorkerCommand(Guid Id, int EmployeeId, bool SendInvitation):IYummyCommand
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName) =>
            Envelope<UpgradeToWorkerCommand>.Create(this, orgCode, username, stationName);

        /// <summary>
        /// The command's fields are copied with no checks, and the event's EventStream falls back
        /// to its default of 10.
        /// </summary>
        public WorkerUpgradedEvent Accept() =>new WorkerUpgradedEvent(Id, EmployeeId, SendInvitation);
    }

    public record class WorkerUpgradedEvent(Guid Id, int EmployeeId, bool SendInvitation, int EventStream = 10):IYummyEvent
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName) =>
            Envelope<WorkerUpgradedEvent>.Create(this, orgCode, username, stationName);

    }

}
