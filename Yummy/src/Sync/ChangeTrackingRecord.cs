/*
 * Holds one tracked value with a one-character operation code and a version number, and
 * protobuf-net serializes its public members. The setters are private, so the three-argument
 * constructor sets them outside serialization.
 */
using ProtoBuf;

namespace Yummy.Sync
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class ChangeTrackingRecord<T>
    {
        /// <summary>
        /// The constructor does not check that the operation passed in is one of these three codes.
        /// </summary>
        public const char InsertOperation = 'I', UpdateOperation = 'U', DeleteOperation = 'D';

        private T value;
        private char operation;
        private long currentVersion;

        public ChangeTrackingRecord()
        {
        }

        public ChangeTrackingRecord(T value, char operation, long version)
        {
            Value = value;
            Operation = operation;
            CurrentVersion = version;
        }

        public T Value { get => value; private set => this.value = value; }
        public char Operation { get => operation; private set => operation = value; }
        public long CurrentVersion { get => currentVersion; private set => currentVersion = value; }
    }
}
