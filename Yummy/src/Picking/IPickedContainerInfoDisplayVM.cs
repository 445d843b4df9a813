/*
 * View model for one picked container: its tag content, block, picker, optional sequence,
 * container type, fill factor as a numerator and denominator, the warnings collected so far, and
 * an error text. Warnings is an ObservableCollection, so bound views are notified when it changes.
 * ToScannedPickRecord builds a ScannedPickRecord from this state and needs the available punnet
 * types passed in.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Yummy.Agronomy;
using Yummy.Employees;
using Yummy.Picking;
using Yummy.List;

namespace Yummy.Picking
{
    public interface IPickedContainerInfoDisplayVM
    {
        string TagContent { get; }
        Block Block { get; }
        EmployeeSummary Employee { get; }
        int? SequenceId { get; }
        TrayDefinition ContainerType { get; }
        int FillFactorNumerator { get; }
        int FillFactorDenominator { get; }
        ObservableCollection<WarningType> Warnings { get; }
        string Error { get; }
        void AddWarning(WarningType warning);
        ScannedPickRecord ToScannedPickRecord(IEnumerable<PunnetType> punnetTypes);
    }
}
