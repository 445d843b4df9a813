/*
 * Holds per-organisation data. FreshMapping translates the organisation's ids and codes into the
 * matching Fresh codes through lookup tables. Organisation carries its identity, current app
 * versions, server address, season start, feature flags and permissions. Both types are filled
 * only through their constructors and offer no way to change values afterwards, though they keep
 * the collections they are given.
 */
using System;
using System.Collections.Generic;
using Yummy.Types;

namespace Yummy.Central
{
    public class FreshMapping
    {
        public FreshMapping(string? supplierCode, Dictionary<int, string> customerNames, Dictionary<Guid, string> produceCodes,
            Dictionary<int, string> outerUnitCodes, Dictionary<int, string> innerUnitCodes, Dictionary<string, string> gradeCodes,
            Dictionary<string, string> sizeCodes)
        {
            // The dictionaries are stored as given, not copied, so later changes by the caller
            // show through every lookup.
            this.supplierCode = supplierCode;
            this.customerNames = customerNames;
            this.produceCodes = produceCodes;
            this.outerUnitCodes = outerUnitCodes;
            this.innerUnitCodes = innerUnitCodes;
            this.gradeCodes = gradeCodes;
            this.sizeCodes = sizeCodes;
        }

        private string? supplierCode;
        private Dictionary<int, string> customerNames;
        private Dictionary<Guid, string> produceCodes;
        private Dictionary<int, string> outerUnitCodes;
        private Dictionary<int, string> innerUnitCodes;
        private Dictionary<string, string> gradeCodes;
        private Dictionary<string, string> sizeCodes;

        /// <summary>
        /// Returns the stored code as is, which may be null.
        /// </summary>
        public string? GetFreshSupplierCode()
        {
            if (supplierCode != null)
            {
                return supplierCode;
            }
            return null;
        }

        /// <summary>
        /// Each lookup returns null for a missing key rather than throwing, so callers must treat
        /// null as "no mapping". Example: if customerNames holds key 7, GetCustomerName(7) gives
        /// its name and GetCustomerName(8) gives null.
        /// </summary>
        public string? GetCustomerName(int growerCustomerId) { 
            if (customerNames.TryGetValue(growerCustomerId, out var customerName))
                {
                return customerName;
            }
            
            return null;
        }

        public string? GetFreshProduce(Guid growerCultivarId) { 
            if (produceCodes.TryGetValue(growerCultivarId, out var producecode))
            {
                return producecode;
            }
            
            return null;
        }

        public string? GetFreshOuterUnitType(int punnetTypeId)
        {
            if (outerUnitCodes.TryGetValue(punnetTypeId, out var outerUnitCode))
            {
                return outerUnitCode;
            }

            return null;
        }

        public string? GetFreshInnerUnitType(int punnetTypeId)
        {
            if (innerUnitCodes.TryGetValue(punnetTypeId, out var innerUnitCode))
            {
                return innerUnitCode;
            }

            return null;
        }

        public string? GetFreshGrade(string yummyGrade)
        {
            // Key matching follows the comparer the dictionary was built with. A null grade or
            // size throws ArgumentNullException instead of returning null.
            if (gradeCodes.TryGetValue(yummyGrade, out var gradeCode))
            {
                return gradeCode;
            }

            return null;
        }

        public string? GetFreshSize(string yummySize)
        {
            if (sizeCodes.TryGetValue(yummySize, out var sizeCode))
            {
                return sizeCode;
            }

            return null;
        }
    }

    public class Organisation
    {
        public Organisation(
            string shortCode,
            string code,
            string? freshSupplierCode,
            string name,
            SemVersion currentFieldAppVersion,
            SemVersion currentFMSVersion,
            SemVersion yummyServiceVersion,
            string serverUrl,
            int seasonStartMonth,
            FeatureSet features,
            string[] permissions,
            string? payrollEmail
        )
        {
            ShortCode = shortCode;
            Code = code;
            FreshSupplierCode = freshSupplierCode;
            Name = name;
            CurrentFieldAppVersion = currentFieldAppVersion;
            CurrentFMSVersion = currentFMSVersion;
            YummyServiceVersion = yummyServiceVersion;
            ServerUrl = serverUrl;
            // The value is stored without a range check, so months outside 1 to 12 are kept as
            // given.
            SeasonStartMonth = seasonStartMonth;
            Features = features;
            // The array is stored by reference. The private setter stops the array being replaced,
            // but not its elements being changed.
            Permissions = permissions;
            PayrollEmail = payrollEmail;
        }

        public string ShortCode { get; private set; }

        public string Code { get; private set; }

        public string? FreshSupplierCode { get; private set; }

        public string Name { get; private set; }

        public SemVersion CurrentFieldAppVersion { get; private set; }

        public SemVersion CurrentFMSVersion { get; private set; }

        public SemVersion YummyServiceVersion { get; private set; }

        public string ServerUrl { get; private set; }

        public int SeasonStartMonth { get; private set; }

        public FeatureSet Features { get; private set; }

        public string[] Permissions { get; private set; }

        public string? PayrollEmail { get; private set; }
    }
}
