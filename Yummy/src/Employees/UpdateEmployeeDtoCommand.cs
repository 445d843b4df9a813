/*
 * Wraps an OrgEmployeeDto with a Guid id, can be envelope-wrapped, and through Accept becomes an
 * EmployeeDtoUpdatedEvent on the Employee stream.
 */
using ProtoBuf;
using System;

using Yummy.Types;

namespace Yummy.Employees
{
    /// <summary>
    /// AllFields makes protobuf-net serialize every field, including the auto-property backing
    /// fields, and SkipConstructor lets it create instances without running the constructor.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class UpdateEmployeeDtoCommand : IYummyCommand
    {
        public Guid Id { get; set; }
        public OrgEmployeeDto Employee { get; set; }

        public UpdateEmployeeDtoCommand(Guid id, OrgEmployeeDto employee)
        {
            Id = id;
            Employee = employee;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<UpdateEmployeeDtoCommand>.Create(this, orgCode, username, stationName, Guid.NewGuid());
        }

        /// <summary>
        /// Employee must not be null and its EmployeeId must hold a value, or the .Value read
        /// throws before any event is built.
        /// </summary>
        public EmployeeDtoUpdatedEvent Accept()
        {
            return new EmployeeDtoUpdatedEvent(Id, Employee.EmployeeId.Value, Employee.GetDisplayName(), (int)EventStreamType.Employee);
        }
    }
}
