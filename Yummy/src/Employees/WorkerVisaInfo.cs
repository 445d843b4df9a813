/*
 * Holds an employee's visa dates and derives how many days remain until expiry.
 */
namespace Yummy.Employees
{
    public class WorkerVisaInfo
    {
        public int EmployeeId { get; private set; }
        public DateTime? StartDate { get; private set; }
        public DateTime? LastWorked { get; private set; }
        public DateTime? VisaExpiry { get; private set; }

        public WorkerVisaInfo(int employeeId, DateTime? startDate, DateTime? lastWorked, DateTime? visaExpiry)
        {
            EmployeeId = employeeId;
            StartDate = startDate;
            LastWorked = lastWorked;
            VisaExpiry = visaExpiry;
        }

		public int? DaysToExpiry
		{
			get
			{
				if(VisaExpiry is null)
				{
					return null;
				}
				else
				{
					// Measures from LastWorked, or from today when it is null, to VisaExpiry. The
					// cast truncates toward zero, so 10.5 days give 10, and an expiry before that
					// date gives a negative count.
					var res = (VisaExpiry - LastWorked.GetValueOrDefault(DateTime.Today)).Value;
					
					return (int)res.TotalDays;
				}
			}
		}
    }
}
