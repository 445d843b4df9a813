namespace Yummy.Hardware;

/// <summary>
/// Values are just the seed data ids
/// </summary>
public enum BarcodeType
{
    /// <summary>
    /// The numeric values are stored ids, so never renumber or reuse them.
    /// </summary>
    None = 0,
    ActivityId = 1,
    CageNumber = 2,
    EmployeeId = 3,
    FieldNumber = 4,               
    FruitGrade = 5,
    Vehicle = 6, //dump bin truck
    InnerQuantity = 7, //in-circuit only
    TrayLabel = 8,
    PickingTrolley = 9, //can be duplicated, replacing a scanned trolley
    Quantity = 10,
    Role = 11,
    Tray = 12,
    Punnet = 13,
    PunnetBox = 14,
    PunnetBoxTag = 15,
    Cultivar = 16,
    Warning = 17, //weight is out of tolerance with current cultivar of box
    XLabel = 18,
    FieldRow = 19,
    PlantingBox = 20,
    WorkerTag = 21, 
    PunnetTag = 22, 
    TeamTag = 23,
    Level2 = 24,
    OuterQuantity = 25, //in-circuit only
    ContainerQuantity = 26, //in-circuit only
    BlockRow = 27,
    BlockCell = 28,
    /// <summary>
    /// Shares the employee tag with EmployeeId; both forms must stay decodable.
    /// </summary>
    WorkerId = 29, //printed on the employee tags now we used to print the employee guid. This means we can use those existing employee tags
    PickerNumber = 30,
    TagNumber = 31,
    // Plain symbologies, for codes printed without a content prefix (cards, tag sheets).
    CODE128B = 32,
    Code128B = CODE128B,
    Code128 = CODE128B,
    QRcode = 33,
    DUPLICATION = 34
}
