/*
 * Defines the fixed system codes that mark built-in timesheet activities; TimesheetActivity
 * compares its SystemCode against these for IsClockOff, IsPicking, IsPacking and IsWet.
 */
namespace Yummy.Work
{
    public struct ActivitySystemCodes
    {
        public const string None = "NONE";
        public const string ClockOff = "CLOCKOFF";
        public const string Picking = "PICKING";
        public const string Packing = "PACKING";
        public const string WetWeatherDay = "WET";
        public const string Delivery = "DELIVERY";
        public const string Tractor = "TRACTOR";
        public const string Planting = "PLANTING";

        /// <summary>
        /// Builds a new array on each call. None is left out, and the order differs from the
        /// declaration order.
        /// </summary>
        public static string[] GetAll()
        {
            return new string[]
            {
                ClockOff,
                Picking,
                Packing,
                WetWeatherDay,
                Planting,
                Delivery,
                Tractor
            };
        }
    }
}
