/*
 * Holds one organisation's identity, versions, settings and feature data. All properties have
 * private setters, so after construction only the FMS version, the field app version and the
 * employee sequence change, through the three update methods. ToOrganisation copies the current
 * values into an Organisation, so call it after any upgrades that should be reflected.
 */
using Yummy.Types;

namespace Yummy.Central
{
    /// <summary>
    /// Description of a Customer.  Used internally by the Central to identify customers.
    /// </summary>
    public class OrganisationInfo
    {

        /// <summary>
        /// Stores every argument as given, with no checks; permissions, payrollEmail and
        /// employeeSequence default to null when left out.
        /// </summary>
        public OrganisationInfo(
            string shortCode,
            string code,
            string freshSupplierCode,
            string name,
            int? primaryContractorId,
            int? primaryGrowerId,
            SemVersion currentFieldAppVersion,
            SemVersion currentFMSVersion,
            SemVersion yummyServiceVersion,
            string serverUrl,
            int seasonStartMonth,
            FeatureSet features,
            string[] permissions = null,
            string payrollEmail = null,
            string employeeSequence = null
            )
        {
            ShortCode = shortCode;
            Code = code;
            FreshSupplierCode = freshSupplierCode;
            Name = name;
            PrimaryContractorId = primaryContractorId;
            PrimaryGrowerId = primaryGrowerId;
            CurrentFieldAppVersion = currentFieldAppVersion;
            CurrentFMSVersion = currentFMSVersion;
            YummyServiceVersion = yummyServiceVersion;
            ServerUrl = serverUrl;
            SeasonStartMonth = seasonStartMonth;
            Features = features;
            Permissions = permissions;
            PayrollEmail = payrollEmail;
            EmployeeSequence = employeeSequence;
        }

        public string ShortCode {get; private set;}
        
        public string Code {get; private set;}
        
        public string FreshSupplierCode {get; private set;}

        public string Name {get; private set;}
        
        public int? PrimaryContractorId {get; private set;}
        
        public int? PrimaryGrowerId {get; private set;}
        
        public SemVersion CurrentFieldAppVersion {get; private set;}
        public SemVersion CurrentFMSVersion {get; private set;}

        public SemVersion YummyServiceVersion {get; private set;}
        
        public string ServerUrl{get; private set;}
        
        public int SeasonStartMonth {get; private set;}
        
        /// <summary>
        /// Permissions is null when the constructor's default is used.
        /// </summary>
        public FeatureSet Features {get; private set;}
        public string[] Permissions {get; private set;}

        public string PayrollEmail {get; private set;}
        
        public string EmployeeSequence {get; private set;}

        /// <summary>
        /// Replaces the version outright; nothing compares it with the current one, so a lower
        /// version is accepted too.
        /// </summary>
        public void UpgradeFMS(SemVersion newVersion)
        {
            CurrentFMSVersion = newVersion;
        }
        
        
        /// <summary>
        /// Sets CurrentFieldAppVersion under the same rule as UpgradeFMS.
        /// </summary>
        public void UpgradeWindowsFieldApp(SemVersion newVersion)
        {
            CurrentFieldAppVersion = newVersion;
        }

        public void ChangeEmployeeSequence(string newSequence)
        {
            EmployeeSequence = newSequence;
        }

        /// <summary>
        /// PrimaryContractorId, PrimaryGrowerId and EmployeeSequence are not passed on, so changes
        /// made through ChangeEmployeeSequence stay on this object; the Features and Permissions
        /// references are handed over as they are.
        /// </summary>
        public Organisation ToOrganisation()
        {
            return new Organisation(
                ShortCode,
                Code,
                FreshSupplierCode,
                Name,
                CurrentFieldAppVersion,
                CurrentFMSVersion,
                YummyServiceVersion,
                ServerUrl,
                SeasonStartMonth,
                Features,
                Permissions,
                PayrollEmail
            );
        }
    }
    
}
