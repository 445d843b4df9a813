/*
 * Converts between a comma-separated feature string and four flags. ToString writes the same names
 * FromFeatures looks for, so the two round-trip.
 */
using System;
using System.Linq;
using System.Text;

namespace Yummy.Central
{
    public class FeatureSet
    {
        public FeatureSet(bool agronomy, bool payroll, bool payrollPaymentSummaries, bool payrollCostBreakdown)
        {
            Agronomy = agronomy;
            Payroll = payroll;
            PayrollPaymentSummaries = payrollPaymentSummaries;
            PayrollCostBreakdown = payrollCostBreakdown;
        }

        public static FeatureSet FromFeatures(string features) {
            if (features == null) throw new ArgumentNullException(nameof(features));
            // RemoveEmptyEntries drops the trailing comma that ToString leaves, so
            // "agronomy,Payroll," splits into two names. An empty string gives all flags false.
            // Spaces are not trimmed, so " Payroll" does not match.
            return FromFeatures(features.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries));
        }

        private static FeatureSet FromFeatures (string[] features)
        {
            if (features == null) throw new ArgumentNullException(nameof(features));
            // Matching is exact and case-sensitive: "agronomy" must be lower-case and the Payroll
            // names capitalised as written. Unknown names are ignored.
            return new FeatureSet(
                agronomy: features.Contains("agronomy"),
                payroll: features.Contains("Payroll"),
                payrollPaymentSummaries: features.Contains("PayrollPaymentSummaries"),
                payrollCostBreakdown: features.Contains("PayrollCostBreakdown")
            );
        }

        public bool Agronomy { get; private set; }
        public bool Payroll { get; private set; }
        public bool PayrollPaymentSummaries { get; private set; }
        public bool PayrollCostBreakdown { get; private set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (Agronomy) sb.Append("agronomy").Append(',');
            if (Payroll) sb.Append("Payroll").Append(',');
            if (PayrollPaymentSummaries) sb.Append("PayrollPaymentSummaries").Append(',');
            if (PayrollCostBreakdown) sb.Append("PayrollCostBreakdown").Append(',');

            // Each set flag is followed by a comma. With no flags set, the result is an empty
            // string.
            return sb.ToString();
        }
    }
}
