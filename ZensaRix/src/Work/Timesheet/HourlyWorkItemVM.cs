/*
 * Holds the employee id and display name for one hourly work row. Whenever the id is assigned, it
 * publishes the row through EmployeeIdChange so listeners can fill in the name with LookupName.
 */
using System;
using System.Linq;
using Yummy.Employees;
using Yummy.Types;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace ZensaRix.Work.Timesheet
{
	public class HourlyWorkItemVM : BindableBase
	{
		private Subject<HourlyWorkItemVM> idSubject = new Subject<HourlyWorkItemVM>();
		private int? employeeId;
		private string employeeName;
		public IObservable<HourlyWorkItemVM> EmployeeIdChange { get => idSubject.AsObservable(); }

		public int? EmployeeId
		{
			get => employeeId;
			set
			{
				employeeId = value;
				OnPropertyChanged("EmployeeId");
				// Fires on every assignment, even when the value has not changed.
				idSubject.OnNext(this);
			}
		}
		public string EmployeeName
		{
			get => employeeName;
			set
			{
				employeeName = value;
				OnPropertyChanged("EmployeeName");
			}
		}

		public static void LookupName(HourlyWorkItemVM vm, EmployeeSummary[] employees)
		{
			var found = employees.FirstOrDefault(a => a.EmployeeId == vm.EmployeeId);
			// If no summary matches the id, the current name is kept.
			if (found != null)
				vm.EmployeeName = found.DisplayName;
		}
	}
}
