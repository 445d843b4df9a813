/*
 * Holds two shared domain lists: FieldAppDomains and FMSDomains both begin with Global and Client,
 * then end with the domain of their own application, FieldApp or FMS.
 */
namespace Yummy.App
{
    public class ApplicationDomainConstants
    {
        public ApplicationDomainConstants()
        {
        }

        public static ApplicationDomain[] FieldAppDomains = new ApplicationDomain[]
        {
            ApplicationDomain.Global,
            ApplicationDomain.Client,
            ApplicationDomain.FieldApp
        };

        public static ApplicationDomain[] FMSDomains = new ApplicationDomain[]
        {
            ApplicationDomain.Global,
            ApplicationDomain.Client,
            ApplicationDomain.FMS
        };
    }
}
