/*
 * Declares permission strings in a dotted scheme, where a child is its root value, a dot and a
 * suffix, such as "pack.trayscan" under "pack". HasPermission in OrgUser and YummyUser grants a
 * child when its root is held. GetPermissions returns a new array of 29 of the 32 constants.
 */
namespace Yummy.Central
{
    public static class YummyPermission
    {
        public const string Security = "security";

        public const string Agronomy = "agronomy";
        public const string Payroll = "payroll";
        public const string Finance = "finance";
        public const string Production = "production";
        public const string DC = "dc";
        public const string Sales = "sales";
        public const string Shed = "shed";
        public const string WORK = "work";
        /// <summary>
        /// Yields "work.punnetissue", which differs from the role name
        /// OrgUserRoles.WorkPunnetIssue; roles and permissions are checked through separate lists.
        /// </summary>
        public const string WorkPunnetIssue = WORK + ".punnetissue";
        public const string WorkTimeClock = WORK + ".timeclock";
        public const string WorkReports = WORK + ".reports";
        
        public const string PACK = "pack";
        /// <summary>
        /// Shares the suffix with WorkPunnetIssue but sits under "pack", so holding "work" does not
        /// grant it.
        /// </summary>
        public const string PackingPunnetIssue = PACK + ".punnetissue";

        public const string PackingPunnetScan = PACK + ".punnetscan";
        public const string PackingTrayScan = PACK + ".trayscan";

        public const string PICK = "pick";
        public const string PickingFull = PICK + ".full";
        public const string PickingSimple = PICK + ".simple";

        public const string SETUP = "setup";
        public const string SetupCustomers = SETUP + ".customers";

        public const string SetupFarm = SETUP + ".farm";

        /// <summary>
        /// The identifier differs from its value "perf", and children build on the value, giving
        /// "perf.pick" and so on.
        /// </summary>
        public const string Performance = "perf";
        public const string PerformancePick = Performance + ".pick";
        public const string PerformancePickOld = Performance + ".pickold";
        public const string PerformancePickabilly = Performance + ".pickabilly";
        public const string PerformancePack = Performance + ".pack";
        public const string PerformanceWarn = Performance + ".warn";
        public const string People = "people";
        public const string PeopleCreate = People + ".create";
        public const string PeopleModify = People + ".modify";
        public const string PeoplePayroll = People + ".payroll";

        /// <summary>
        /// WorkReports, PerformancePickOld and PerformancePickabilly are not in the returned list,
        /// though holding "work" or "perf" still grants them through HasPermission.
        /// </summary>
        public static string[] GetPermissions()
        {
            return new string[]
            {
                Security,
                Agronomy,
                Payroll,
                Finance,
                Production,
                DC,
                Sales,
                Shed,
                WORK,
                WorkPunnetIssue,
                WorkTimeClock,
                PACK,
                PackingPunnetIssue,
                PackingPunnetScan,
                PackingTrayScan,
                PICK,
                PickingFull,
                PickingSimple,
                SETUP,
                SetupCustomers,
                SetupFarm,
                Performance,
                PerformancePick,
                PerformancePack,
                PerformanceWarn,
                People,
                PeopleCreate,
                PeopleModify,
                PeoplePayroll
            };
        }

    }
}
