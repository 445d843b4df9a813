using System;

namespace Yummy.Picking;

/// <summary>
/// One weighing of a picking tray (route picking/trayhistory): who picked it, where and when.
/// </summary>
public class TrayHistory
{
    public int TrayNumber { get; set; }
    public int EmployeeId { get; set; }
    public int BlockId { get; set; }
    public DateTime WeighedAt { get; set; }
}
