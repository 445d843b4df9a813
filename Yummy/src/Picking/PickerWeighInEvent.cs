/*
 * Captures a single weigh-in by one employee at a station: the field number, an optional cage and
 * gross weight, the tray numbers read and any warnings raised. The primary-constructor parameters
 * are exposed through expression-bodied properties, and Envelop passes id on to Envelope.Create.
 */
using Yummy.Types;

namespace Yummy.Picking;

[Message("picker_weigh_in", 1)]
public class PickerWeighInEvent(
    Guid id,
    int employeeId,
    DateTimeOffset weighedAt,
    string stationName,
    int fieldNumber,
    int? cage,
    float? grossWeight,
    int[] trayNumbers,
    string[] warnings,
    int eventStream = (int)EventStreamId.PickRecordActivityEvents) : IYummyEvent
{
    public Guid Id => id;
    public int EmployeeId => employeeId;
    public DateTimeOffset WeighedAt => weighedAt;
    public string StationName => stationName;
    public int FieldNumber => fieldNumber;
    public int? Cage => cage;
    public float? GrossWeight => grossWeight;
    public int[] TrayNumbers => trayNumbers;
    public string[] Warnings => warnings;
    /// <summary>
    /// Initialised to the same PickRecordActivityEvents stream that PickRecordAddedEvent uses.
    /// </summary>
    public int EventStream { get; private set; } = (int)EventStreamId.PickRecordActivityEvents;

    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<PickerWeighInEvent>.Create(this, orgCode, username, stationName, id);
}
