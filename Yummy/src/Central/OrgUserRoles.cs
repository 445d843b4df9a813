/*
 * Declares the organisation-level role names, each valued by nameof to match its identifier, and
 * GetRoles, which returns all six in a new array on every call.
 */
namespace Yummy.Central
{
    public static class OrgUserRoles
    {
        public const string Agronomy = nameof(Agronomy);
        public const string Finance = nameof(Finance);
        public const string IT = nameof(IT);
        public const string Payroll = nameof(Payroll);
        public const string Shed = nameof(Shed);
        public const string WorkPunnetIssue = nameof(WorkPunnetIssue);

        public static string[] GetRoles()
        {
            return new string[] {
                Agronomy,
                Finance,
                IT,
                Payroll,
                Shed,
                WorkPunnetIssue
            };
        }
    }
}
