/*
 * Two small immutable types: one counts the days an employee worked between a start and an end
 * date, and the other pairs a tax table code with a description, plus constants for three codes.
 */
namespace Yummy.Employees
{
    public class SecondVisaWorkSummary
    {
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public int DaysWorked { get; private set; }

		public int EmployeeId { get; private set; }


        public SecondVisaWorkSummary(DateTime startDate, DateTime endDate, int daysWorked, int employeeId)
        {
            StartDate = startDate;
            EndDate = endDate;
            DaysWorked = daysWorked;
			EmployeeId = employeeId;
        }
    }

    public class TaxTableType
    {
        public string TaxType { get; private set; }
        public string Description { get; private set; }

        public TaxTableType(string taxType, string description)
        {
            TaxType = taxType;
            Description = description;
        }

        /// <summary>
        /// These constant codes stand apart from any instance; the constructor does not check
        /// TaxType against them.
        /// </summary>
        public const string WorkingHolidayMaker = "whm";
        public const string Resident = "res";
        public const string SeasonalWorkerProgram = "swp";
    }
}
