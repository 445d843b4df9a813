/*
 * Defines a performance reporter that lists its report names and asynchronously runs a named
 * report over worker pay records with a file name, returning a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;
using Yummy.Performance;

namespace Yummy.Performance
{
    public interface IPerfReporter
    {
        public IEnumerable<string> ReportNames { get; }

        public Task<string> RunReport(string reportName, IEnumerable<PerfWorkerPay> records, string fileName);

    }
}
