/*
 * Pairs a Guid id with an EmployeeSummary and, through Envelop, passes the instance to
 * Envelope.Create with org code, user name and station name.
 */
using System;

using Yummy.Types;

namespace Yummy.Employees
{
    public class NotifyContractorChangedOperation : IYummyOperation
    {
        /// <summary>
        /// Both fields are assigned only in the constructor and exposed without setters, so they do
        /// not change after construction.
        /// </summary>
        private Guid id;
        private EmployeeSummary summary;

        public Guid Id { get => id; }
        public EmployeeSummary Summary { get => summary; }

        public NotifyContractorChangedOperation(Guid id, EmployeeSummary summary)
        {
            this.id = id;
            this.summary = summary;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<NotifyContractorChangedOperation>.Create(this, orgCode, username, stationName);
        }
    }


}
