using ProtoBuf;

namespace Yummy.Employees;

/// <summary>
/// One employee's stay in a donga: when assigned and unassigned, the rent and bond, the rental
/// agreement and the key. Id is -1 for a stay not saved yet.
/// </summary>
[ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
public class DongaOccupancyRecord
{
    public DongaOccupancyRecord(int id, int dongaId, int employeeId, DateTime assignedAt, DateTime? unassignedAt,
        decimal weeklyRent, decimal bondRentToCollect, bool rentalAgreementSigned, DateTime? keyIssuedOn, DateTime? keyReturnedOn)
    {
        Id = id;
        DongaId = dongaId;
        EmployeeId = employeeId;
        AssignedAt = assignedAt;
        UnassignedAt = unassignedAt;
        WeeklyRent = weeklyRent;
        BondRentToCollect = bondRentToCollect;
        RentalAgreementSigned = rentalAgreementSigned;
        KeyIssuedOn = keyIssuedOn;
        KeyReturnedOn = keyReturnedOn;
    }

    public int Id { get; private set; }
    public int DongaId { get; private set; }
    public int EmployeeId { get; private set; }
    public DateTime AssignedAt { get; private set; }
    public DateTime? UnassignedAt { get; private set; }
    public decimal WeeklyRent { get; private set; }
    public decimal BondRentToCollect { get; private set; }
    public bool RentalAgreementSigned { get; set; }
    public DateTime? KeyIssuedOn { get; set; }
    public DateTime? KeyReturnedOn { get; set; }
}
