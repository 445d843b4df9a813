/*
 * Editor loaded asynchronously with one event record and its worker; PickActionMode lists view,
 * delete-confirmation and single-field edit modes.
 */
using Yummy.Performance;

namespace ZensaRix.Performance.PerfPage;

public interface IPerfRecordEditor
{
    Task LoadEvent(PerfEventRecordDisplay record, IPerfWorker worker);
    void Clear();
}

public enum PickActionMode
{
    View,
    ConfirmDelete,
    EditWeight,
    EditCount,
    EditEmployeeId,
    EditBlock,
    EditContainerType
}
