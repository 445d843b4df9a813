/*
 * Holds a request to delete one custom piecework record from a batch identified only by its id. It
 * can be wrapped in an envelope, and Accept produces the matching deleted event.
 */
using Yummy.Types;

namespace Yummy.Work
{
    public class DeletePiecemealRecordCommand: IYummyCommand
    {
        public Guid Id { get; private set; }
        public Guid BatchId { get; private set; }
        public CustomPieceworkRecord Record { get; private set; }
        public DeletePiecemealRecordCommand(Guid id, Guid batchId, CustomPieceworkRecord record)
        {
         Id = id;
         BatchId = batchId;
         Record = record;
        }
        public IEnvelope Envelop(string orgCode, string username, string stationName)
         =>Envelope<DeletePiecemealRecordCommand>.Create(this, orgCode, username, stationName);

        /// <summary>
        /// Unlike the batch commands, the event carries the whole record along with the batch id
        /// given to the constructor.
        /// </summary>
        public PiecemealRecordDeletedEvent Accept()=> new(Id,BatchId,Record);
    }
}
