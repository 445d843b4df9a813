/*
 * Carries weigh-in data for transfer: the same fields as PickingWeighIn without the payslip, and
 * with trays given only as integer ids. It uses implicit protobuf-net numbering of the public
 * properties.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Picking;

[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class PickingWeighInDto
{
    private PickingWeighInDto() { }

    public PickingWeighInDto(Guid weighInId, int id, int employeeId, DateTime weighedAt, string stationName, int fieldNumber, int? cage, float grossWeight)
    {
        WeighInId = weighInId;
        Id = id;
        EmployeeId = employeeId;
        WeighedAt = weighedAt;
        StationName = stationName;
        FieldNumber = fieldNumber;
        Cage = cage;
        GrossWeight = grossWeight;
    }


    public Guid WeighInId { get; private set; }

    public int Id { get; private set; }

    public int EmployeeId { get; private set; }

    public DateTime WeighedAt { get; private set; }

    public string StationName { get; private set; }

    public int FieldNumber { get; private set; }

    public int? Cage { get; private set; }

    public float GrossWeight { get; private set; }

    public int[]? Trays { get; private set; }

    public void SetTrays(IEnumerable<int> trays)
    {
        // Null or empty input leaves Trays untouched, so it stays null rather than becoming an
        // empty array. The input is enumerated twice, once for Count and once for ToArray.
        if (trays != null && trays.Count() > 0)
            Trays = trays.ToArray();
    }
}
