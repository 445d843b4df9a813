/*
 * Each event carries an EventStream number that groups it by area, and YummyEventStreams holds the
 * known numbers as constants.
 */
namespace Yummy.Types
{
    public interface IYummyEvent : IMessage
    {
        int EventStream { get; }
    }

    public static class YummyEventStreams
    {
        public const int App = 5;

        public const int User = 7;

        public const int Employee = 10;

        public const int Contractor = 20;

        public const int Work = 30;

        public const int Picking = 40;

        public const int Packing = 50;

        public const int Sales = 60;

        public const int Payroll = 90;

        /// <summary>
        /// Constants are not listed in numeric order, since PunnetIssue (53) and Weather (56)
        /// appear after Payroll. Check every value before adding a new one so that no number is
        /// reused.
        /// </summary>
        public const int PunnetIssue = 53;

        public const int Weather = 56;

        public const int Equipment = 92;

        public const int PunnetTray = 101;


        public const int Cultivar = 102;

        public const int Grade = 103;

        public const int Size = 104;

        // debug
        public const int QuabeTo = 900;
    }
}
