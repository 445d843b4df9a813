/*
 * Queued command to delete imported work for one employer between two dates, carried from a source
 * org code to a destination org code.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public record DeleteImportedWorkCommand(
            Guid Id,
            string DestOrgCode,
            string SourceOrgCode,
            int EmployerId,
            DateTime StartDate,
            DateTime EndDate
        ) : IYummyQueuedCommand, IYummyCommand
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<DeleteImportedWorkCommand>.Create(this, orgCode, username, stationName);

        /// <summary>
        /// Copies all six fields unchanged, in the same order, into the event.
        /// </summary>
        public ImportedWorkDeletedEvent Accept()
        {
            return new ImportedWorkDeletedEvent(Id, DestOrgCode, SourceOrgCode, EmployerId, StartDate, EndDate);
        }
    }
}
