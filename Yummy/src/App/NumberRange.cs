/*
 * Defines the four number domains (worker tags, batch units, batch numbers and pallets) and their
 * range settings. The settings are held in the static Ranges list, which the static constructor
 * builds once before first use.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;

namespace Yummy.App
{
    public class NumberRange
    {

        public const string DomainWorkerTag = "workertag";
        public const string DomainBatchUnit = "batchunit";
        public const string DomainBatchNumber = "batchnumber";
        public const string DomainPallet = "pallet";


        public string Domain { get; set; }

        public int RangeStart { get; set; }
        public int? RangeEnd { get; set; }
        public int ClaimAmount { get; set; }
        public int LoopNumber { get; set; }        
        public int MaxDaysOffline { get; set; }

        public NumberRange(string domain, int rangeStart, int? rangeEnd, int claimAmount, int loopNumber, int maxDaysOffline)
        {
            this.Domain = domain;
            this.RangeStart = rangeStart;
            this.RangeEnd = rangeEnd;
            this.ClaimAmount = claimAmount;
            this.LoopNumber = loopNumber;
            this.MaxDaysOffline = maxDaysOffline;
        }

        public static List<NumberRange> Ranges;
        static NumberRange()
        {
            Ranges = new List<NumberRange>();
            // Worker tags run from 1 to 62^4 - 1 = 14,776,335 and are claimed 100000 at a time;
            // the other three domains have a null RangeEnd, meaning no upper bound is set.
            Ranges.Add(
                new NumberRange(DomainWorkerTag, 1, ((int)Math.Pow(62, 4)) - 1, 100000, 1, 2)
            );
            Ranges.Add(
                new NumberRange(DomainBatchUnit, 1, null, 10000, 1, 2)
            );
            // Batch numbers and pallets start at 1000 and are claimed 100 and 1000 at a time; all
            // four domains use loop number 1 and 2 max days offline.
            Ranges.Add(
                new NumberRange(DomainBatchNumber, 1000, null, 100, 1, 2)
            );
            Ranges.Add(
                new NumberRange(DomainPallet, 1000, null, 1000, 1, 2)
            );

        }
    }
}
