/*
 * Holds claim type names as constants; each one except Role is its own member name via nameof,
 * while Role is the lowercase string role.
 */
namespace Yummy.Central
{
    public static class YummyClaimTypes
    {

        public const string OrgCode = nameof(OrgCode);
        public const string Permission = nameof(Permission);
        public const string DisplayName = nameof(DisplayName);

        public const string EmployerId = nameof(EmployerId);

        public const string WorkerId = nameof(WorkerId);

        public const string DivisionFilter = nameof(DivisionFilter);
        public const string Role = "role";
    }
}
