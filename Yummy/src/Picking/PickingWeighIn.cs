/*
 * Records one weigh-in: employee, time, station, field, optional cage, gross weight and optional
 * payslip. Its trays are attached afterwards through SetTrays. Protobuf-net numbers the public
 * properties implicitly rather than by explicit tags, so adding or renaming one can change the
 * wire layout. The private parameterless constructor is there for the deserializer.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Yummy.Picking;

[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class PickingWeighIn
{
    private PickingWeighIn() { }

    public PickingWeighIn(Guid weighInId, int id, int employeeId, DateTime weighedAt, string stationName, int fieldNumber, int? cage, float grossWeight, int? payslipId)
    {
        WeighInId = weighInId;
        Id = id;
        EmployeeId = employeeId;
        WeighedAt = weighedAt;
        StationName = stationName;
        FieldNumber = fieldNumber;
        Cage = cage;
        GrossWeight = grossWeight;
        PayslipId = payslipId;
    }


    public Guid WeighInId { get; private set; }

    public int Id { get; private set; }

    public int EmployeeId { get; private set; }

    public DateTime WeighedAt { get; private set; }

    public string StationName { get; private set; }

    public int FieldNumber { get; private set; }

    public int? Cage { get; private set; }

    public float GrossWeight { get; private set; }

    public int? PayslipId { get; private set; }

    /// <summary>
    /// Stays null until SetTrays is called.
    /// </summary>
    public List<PickingWeighInTray>? Trays { get; private set; }

    public void SetTrays(IEnumerable<PickingWeighInTray> trays)
    {
        // Copies the items into a new list and replaces any earlier one, so later changes to the
        // source sequence are not seen here.
        Trays = new List<PickingWeighInTray>(trays);
    }
}
