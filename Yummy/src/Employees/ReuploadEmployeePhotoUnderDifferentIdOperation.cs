/*
 * Names an old and a new employee id under a Guid id and wraps itself in an envelope for sending.
 */
using System;

using Yummy.Types;

namespace Yummy.Employees
{
    public class ReuploadEmployeePhotoUnderDifferentIdOperation : IYummyOperation
    {
        /// <summary>
        /// These setters are public, so any caller can change the ids after construction, and an
        /// envelope created earlier may then not match the current values.
        /// </summary>
        public Guid Id { get; set; }
        public int OldEmployeeId { get; set; }
        public int NewEmployeeId { get; set; }

        public ReuploadEmployeePhotoUnderDifferentIdOperation(Guid id, int oldEmployeeId, int newEmployeeId)
        {
            Id = id;
            OldEmployeeId = oldEmployeeId;
            NewEmployeeId = newEmployeeId;
        }

        /// <summary>
        /// Each call passes a newly generated Guid to Create, so repeated calls never share that
        /// value.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<ReuploadEmployeePhotoUnderDifferentIdOperation>.Create(this, orgCode, username, stationName, Guid.NewGuid());
        }
    }


}
