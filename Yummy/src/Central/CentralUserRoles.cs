/*
 * Declares the central role names as string constants, most set by nameof so each value equals its
 * identifier, and GetRoles, which hands back a list of them.
 */
namespace Yummy.Central
{
    public static class CentralUserRoles
    {
        public const string Agronomist = nameof(Agronomist);
        public const string ApiServer = nameof(ApiServer);
        /// <summary>
        /// The identifier has three m's but the value is spelled "CentralCommander", so stored role
        /// strings match this value, not the identifier's text.
        /// </summary>
        public const string CentralCommmander = "CentralCommander";
        public const string Contractor = nameof(Contractor);
        public const string Finance = nameof(Finance);
        public const string OfficeAdmin = nameof(OfficeAdmin);
        public const string Packer = nameof(Packer);
        public const string PackStation = nameof(PackStation);
        public const string PickStation = nameof(PickStation);
        public const string PowerUser = nameof(PowerUser);
        public const string Sales = nameof(Sales);
        public const string ShedManager = nameof(ShedManager);
        public const string SuperUser = nameof(SuperUser);
        public const string WeatherService = nameof(WeatherService);


        /// <summary>
        /// Builds a new array on every call, so a caller can change it freely; ApiServer and
        /// Contractor are left out of it.
        /// </summary>
        public static string[] GetRoles()
        {
            return new string[]
            {
                SuperUser,
                CentralCommmander,
                PowerUser,
                Finance,
                Agronomist,
                OfficeAdmin,
                Sales,
                PickStation,
                PackStation,
                ShedManager,
                Packer,
                WeatherService
            };
        }
    }
}
