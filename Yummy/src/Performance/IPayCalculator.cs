/*
 * Contract for computing a worker's pay, turning output targets into unit rates for that pay, and
 * setting costs on pick events.
 */
using System.Collections.Generic;
using Yummy.Picking;

namespace Yummy.Performance
{

    public interface IPayCalculator
    {
        decimal CalculatePay(IPerfWorker p);
        IEnumerable<UnitRate> TransformOutputsToRates(PerfWorkerPay p, IEnumerable<UnitOutputTarget> rates);
        void SetEventCosts(IEnumerable<PickEventPerformance> events, PerfWorkerPay p);
    }
}
