/*
 * Carries a change-tracking retention period and sync version, serialized by protobuf-net with
 * field numbers assigned implicitly to public members; the parameterless constructor lets
 * deserializers create it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Yummy.Sync
{
    [ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
    public class ChangeTrackingStatus
    {
        public ChangeTrackingStatus() { }

        public ChangeTrackingStatus(TimeSpan retentionTime, long syncVersion)
        {
            RetentionTime = retentionTime;
            SyncVersion = syncVersion;
        }
        public TimeSpan RetentionTime { get; private set; }

        public long SyncVersion { get; private set; }
    }
}
