/*
 * Worker tag domains are numbered from 1, so the default value 0 matches no named member.
 */
namespace Yummy.Work;

public enum WorkerTagDomain
{
    PunnetScan = 1,
    PackedTray = 2,
    PickerWeighIn = 3
}
