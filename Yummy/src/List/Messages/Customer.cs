/*
 * Defines the messages for adding, updating and deleting customers. Each command's Accept turns it
 * into the matching event, which gets a newly generated Guid and carries either the customer data
 * or the numeric customer id. Each command and event can wrap itself in an envelope with the
 * organisation code, user name and station name. Both events report event stream 60.
 */
using ProtoBuf;
using Yummy.Types;

namespace Yummy.List.Messages
{
    public class CustomerAddOrUpdateEvent : IYummyEvent
    {
        private readonly Guid id;

        private readonly Customer customerInfo;

        public CustomerAddOrUpdateEvent(Guid id, Customer customerInfo)
        {
            this.id = id;
            this.customerInfo = customerInfo;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Passes this instance as the payload of an envelope typed to this event class; the
            // final argument is always null in this file's Envelop methods.
            IEnvelope<CustomerAddOrUpdateEvent> envelope = Envelope<CustomerAddOrUpdateEvent>.Create(this, orgCode, username, stationName, null);

            return envelope;
        }

        /// <summary>
        /// CustomerDeletedEvent returns the same value, so customer add/update and delete events
        /// share stream number 60.
        /// </summary>
        public int EventStream { get { return 60; } }

        public Guid Id { get => id; }
        public Customer CustomerInfo { get => customerInfo; }
    }

    /// <summary>
    /// With ImplicitFields.AllFields, protobuf-net serializes every field, including the private
    /// readonly id and customerInfo. SkipConstructor makes deserialization fill those fields
    /// without running the constructor below.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class AddOrUpdateCustomerCommand : IYummyCommand
    {
        private readonly Guid id;

        private readonly Customer customerInfo;

        public AddOrUpdateCustomerCommand(Guid id, Customer customerInfo)
        {
            this.id = id;
            this.customerInfo = customerInfo;
        }

        public CustomerAddOrUpdateEvent Accept()
        {
            // The event gets a fresh Guid and not the command's Id, so the two ids differ; only
            // customerInfo passes from command to event.
            CustomerAddOrUpdateEvent customerAddedEvent = new CustomerAddOrUpdateEvent(Guid.NewGuid(), this.customerInfo);
            return customerAddedEvent;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            IEnvelope<AddOrUpdateCustomerCommand> envelope = Envelope<AddOrUpdateCustomerCommand>.Create(this, orgCode, username, stationName, null);

            return envelope;
        }

        public Guid Id { get => id; }
        public Customer CustomerInfo { get => customerInfo; }
    }

    public class CustomerDeletedEvent : IYummyEvent
    {
        private readonly Guid id;

        private readonly int customerId;

        public CustomerDeletedEvent(Guid id, int customerId)
        {
            this.id = id;
            this.customerId = customerId;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            IEnvelope<CustomerDeletedEvent> envelope = Envelope<CustomerDeletedEvent>.Create(this, orgCode, username, stationName, null);

            return envelope;
        }

        public int EventStream { get { return 60; } }

        public Guid Id { get => id; }
        public int CustomerId { get => customerId; }
    }


    public class DeleteCustomerCommand : IYummyCommand
    {

        private readonly Guid id;

        private readonly int customerId;

        public DeleteCustomerCommand(Guid id, int customerId)
        {
            this.id = id;
            this.customerId = customerId;

        }
        public CustomerDeletedEvent Accept()
        {

            // As with the add/update command, the event id is a new Guid; only the integer
            // customer id is copied from command to event.
            CustomerDeletedEvent eventMessage = new CustomerDeletedEvent(Guid.NewGuid(), this.customerId);
            return eventMessage;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            IEnvelope<DeleteCustomerCommand> envelope = Envelope<DeleteCustomerCommand>.Create(this, orgCode, username, stationName, null);

            return envelope;
        }

        public Guid Id { get => id; }
        public int CustomerId { get => customerId; }
    }
}
