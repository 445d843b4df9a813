/*
 * Holds one payroll week together with its expense costs, both fixed once the object is built.
 */
using Yummy.Financial;
using Yummy.Types;

namespace Yummy.Payroll
{
	public class PayrollCostWeek
	{
		public PayrollCostWeek(YummyWeek week, ExpenseCost[] costs)
		{
			Week = week;
			Costs = costs;
		}

		public YummyWeek Week { get; private set; }
		public ExpenseCost[] Costs { get; private set; }
	}
}
