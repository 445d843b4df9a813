/*
 * Backs a form that records one batch of hours for several employees at once. The batch shares an
 * activity, a location, start, finish and lunch times, and a growing list of employee rows. Text
 * setters parse input into nullable values, recompute work hours (or, when hours are typed, the
 * finish time), and reformat the text; raise() then refreshes every text property and the save
 * command's enabled state. Load with arrays fills the lookup lists and the employees array, which
 * row employee-id changes and saving read. Saving drops rows without a known employee, sends one
 * SubmitTimesheetRecordsCommand through the message stream, and reports through Message, Saved and
 * timed delays.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Data;
using Prism.Commands;
using Prism.Mvvm;
using Yummy.App;
using Yummy.Employees;
using Yummy.List;
using Yummy.Types;
using Yummy.Work;
using Yummy.Work.Timesheet;

namespace ZensaRix.Work.Timesheet;

public class FunctionBatchViewModel : BindableBase
{
	private readonly FarmAppSettings appSettings;
	private readonly IMessageStream messageStream;

	/// <summary>
	/// Holds one subscription per row created by addWorkLine; clearWorkItems disposes them before
	/// removing the rows.
	/// </summary>
	public List<IDisposable> workItemSubscriptions;
	private readonly Subject<bool> savedSubject = new Subject<bool>();
	private readonly Subject<bool> loadedSubject = new Subject<bool>();

	private ObservableCollection<TimesheetActivity> activities;
	private ObservableCollection<Location> locations;

	/// <summary>
	/// Builds one sample row and a preset message, but creates no message stream, no Activities or
	/// Locations views and no cancel command.
	/// </summary>
	public FunctionBatchViewModel()
	{
		SaveWorkCommand = new DelegateCommand(ExecuteSave, CanSave);

		WorkItems = new ObservableCollection<HourlyWorkItemVM>();
		WorkItems.Add(new HourlyWorkItemVM { EmployeeId = 4444, EmployeeName = "Ooee"});

		workItemSubscriptions = new List<IDisposable>();

		setDefaults(DateTime.Today);
		message = "Error: An error occured while sending the request. If you want to send the request properly, you should get serious about it.";
	}

	public FunctionBatchViewModel(IMessageStream stream, FarmAppSettings appSettings)
	{
		this.messageStream = stream;
		this.appSettings = appSettings;

		CancelCommand = new DelegateCommand(ExecuteCancel);
		SaveWorkCommand = new DelegateCommand(ExecuteSave, CanSave);

		WorkItems = new ObservableCollection<HourlyWorkItemVM>();

		activities = new ObservableCollection<TimesheetActivity>();
		Activities = new ListCollectionView(activities);
		// Selection changes in either view call raise, so the save command re-checks CanSave.
		Activities.CurrentChanged += Activities_CurrentChanged;

		locations = new ObservableCollection<Location>();
		Locations = new ListCollectionView(locations);
		Locations.CurrentChanged += Activities_CurrentChanged;

		workItemSubscriptions = new List<IDisposable>();

		// SaveWorkCommand must exist before this point, because the setters reached from
		// ExecuteCancel's rows and from setDefaults call raise, which uses it.
		ExecuteCancel();
		setDefaults(DateTime.Today);

		raise();
	}

	private void Activities_CurrentChanged(object sender, EventArgs e)
	{
		raise();
	}

	public ObservableCollection<HourlyWorkItemVM> WorkItems { get; private set; }
	public ListCollectionView Activities { get; private set; }
	public ListCollectionView Locations { get; private set; }
	public ListCollectionView Jobs { get; private set; }

	private string startText;
	public string StartText
	{
		get => startText;
		set => setStartText(value);
	}

	private string finishText;
	public string FinishText
	{
		get => finishText;
		set => setFinishText(value);
	}

	private string lunchText;
	public string LunchText
	{
		get => lunchText;
		set => setLunchText(value);
	}

	private string workHoursText;
	public string WorkHoursText
	{
		get => workHoursText;
		set => setWorkHoursText(value);
	}

	private DateTime? startTime;
	private DateTime? finishTime;
	// Start and finish text is shown day-first, so it is read back day-first.
	static readonly string[] timeFormats = { "d/M/yyyy H:mm:ss", "d/M/yyyy H:mm" };
	private float? lunchTime;
	private double? workHours;

	private string message;
	public string Message 
	{ 
		get => message; 
		set
		{
			message = value;
			RaisePropertyChanged(nameof(Message));
			RaisePropertyChanged(nameof(GotMessage));
		}
	}

	public bool GotMessage => !string.IsNullOrEmpty(message);

	private bool isSaving;
	public bool IsSaving 
	{
		get => isSaving;
		set
		{
			isSaving = value;
			RaisePropertyChanged(nameof (IsSaving));
		}
	}

	public IObservable<bool> Saved => savedSubject.AsObservable();
	public IObservable<bool> Loaded => loadedSubject.AsObservable();

	public DelegateCommand SaveWorkCommand { get; private set; }
	public DelegateCommand CancelCommand { get; private set; }
	private void ExecuteCancel()
	{
		clearWorkItems();
		addWorkLines(3);
	}

	/// <summary>
	/// Saving needs a selected activity and location, all three times set, and at least one row
	/// with an employee id; workHours itself is not checked.
	/// </summary>
	private bool CanSave()
	{
		if (IsSaving)
		{
			return false;
		}

		if (!(Activities.CurrentItem is TimesheetActivity))
		{
			return false;
		}

		if (!(Locations.CurrentItem is Location))
		{
			return false;
		}

		if (!startTime.HasValue)
		{
			return false;
		}

		if (!finishTime.HasValue)
		{
			return false;
		}

		if (!lunchTime.HasValue)
		{
			return false;
		}

		if (WorkItems.Where(a => a.EmployeeId.HasValue).Count() == 0)
		{
			return false;
		}

		return true;
	}

	private async void ExecuteSave()
	{
		Message = "Saving...";
		IsSaving = true;

		// These early returns, except the employee check, leave IsSaving true and the "Saving..."
		// message shown. They repeat the CanSave checks in case state changed between the check
		// and the call.
		var activity = Activities.CurrentItem as TimesheetActivity;
		if (activity == null)
		{
			return;
		}

		var location = Locations.CurrentItem as Location;
		if (location == null)
		{
			return;
		}

		if (!startTime.HasValue)
		{
			return;
		}

		if (!finishTime.HasValue)
		{
			return;
		}

		if (!lunchTime.HasValue)
		{
			return;
		}

		if (WorkItems.Where(a => a.EmployeeId.HasValue).Count() == 0)
		{
			IsSaving = false;
			Message = null;
			raise();
			return;
		}

		raise();

		DateTime start = startTime.Value;
		DateTime finish = finishTime.Value;
		// These DateTimes have unspecified kind, so each DateTimeOffset takes the local time
		// zone's offset for that instant.
		var st = new DateTimeOffset(start);
		var ft = new DateTimeOffset(finish);

		var employeeIds = new List<int>();

		// The query is lazy: it runs only after the loop below has removed rows, and each Count or
		// foreach re-runs it against employees.
		var validWorkItems = WorkItems.Where(a => a.EmployeeId.HasValue).Where(b => employees.Any(e => e.EmployeeId == b.EmployeeId.Value));

		// Iterates a snapshot array because removing from WorkItems while enumerating it would
		// throw; rows with no id, or an id absent from employees, also disappear from the grid.
		foreach (var item in WorkItems.ToArray())
		{
			if (!item.EmployeeId.HasValue || !employees.Any(e => e.EmployeeId == item.EmployeeId.Value))
			{
				WorkItems.Remove(item);
			}
		}

		if (validWorkItems.Count() == 0)
		{
			IsSaving = false;
			Message = null;
			raise();
			return;
		}

		foreach (var emp in validWorkItems)
		{
			employeeIds.Add(emp.EmployeeId.Value);
		}

		var cmd = new SubmitTimesheetRecordsCommand(Guid.NewGuid(), activity.Id, st, ft, lunchTime.Value,
		    employeeIds, location.Id);
		var result = await messageStream.SendAsync(cmd);


		// On success the form resets to three blank rows and Saved fires. "Saved" shows for about
		// 2.8 s, an error for about 6 s. The IsSaving setter does not re-query the command, so the
		// button state refreshes only at the final raise.
		if (result.Success)
		{
			Message = "Saved";
			savedSubject.OnNext(true);

			ExecuteCancel();
			await Task.Delay(800);
		}
		else
		{
			Message = "Error: " + result.Message;
			await Task.Delay(4000);
		}
		IsSaving = false;

		await Task.Delay(2000);
		Message = null;
		raise();
	}

	private EmployeeSummary[] employees;
	/// <summary>
	/// The activity selection is cleared by Load(workDate), so the user must pick one; clock-off
	/// activities are left out, and the first location is selected.
	/// </summary>
	public void Load(DateTime workDate, TimesheetActivity[] activities, EmployeeSummary[] employees, Location[] locs)
	{
		Load(workDate);
		this.activities.Clear();
		Locations.MoveCurrentTo(null);
		locations.Clear();

		foreach (var activity in activities.Where(a => !a.IsClockOff))
		{
			this.activities.Add(activity);
		}

		foreach (var loc in locs)
		{
			locations.Add(loc);
		}

		Locations.MoveCurrentToFirst();

		this.employees = employees;
		loadedSubject.OnNext(true);
	}

	/// <summary>
	/// Resets selections, times and rows for the given day without touching the lookup lists or
	/// employees.
	/// </summary>
	public void Load(DateTime workDate)
	{
		Activities.MoveCurrentTo(null);
		Locations.MoveCurrentToFirst();
		setDefaults(workDate);
		ExecuteCancel();
		raise();
	}

	private void setDefaults(DateTime day)
	{
		// Defaults are 07:00 to 16:00 with half an hour of lunch, giving 8.50 work hours.
		setStartTime(new DateTime(day.Year, day.Month, day.Day, 7, 0, 0));
		setFinishTime(new DateTime(day.Year, day.Month, day.Day, 16, 0, 0));
		setLunchTime(0.5f);
	}

	private void addWorkLines(int count)
	{
		for (var i = 0; i < count; i++)
		{
			addWorkLine();
		}
	}

	private void addWorkLine()
	{
		var vm = new HourlyWorkItemVM();
		var disposable = vm.EmployeeIdChange.Subscribe(workItemEmployeeIdChange);
		workItemSubscriptions.Add(disposable);
		WorkItems.Add(vm);
	}

	// This event fires a lot more from code than from the ui, but luckily the final state of
	// the ui after user updates should fire at least once int his method.
	private void workItemEmployeeIdChange(HourlyWorkItemVM wVM)
	{
		// Runs before the name lookup, so even a blank or unknown id can add a row; raise is
		// called only when a name is found.
		ensureEmptyLines();

		if (!wVM.EmployeeId.HasValue)
		{
			wVM.EmployeeName = "[blank]";
			return;
		}

		// Reads the employees array stored by Load with arrays.
		var employee = employees.FirstOrDefault(a => a.EmployeeId == wVM.EmployeeId.Value);
		if (employee == null)
		{
			wVM.EmployeeName = "[not found]";
			return;
		}

		wVM.EmployeeName = employee.DisplayName;
		raise();
	}

	private void clearWorkItems()
	{
		foreach (var subscription in workItemSubscriptions)
		{
			subscription.Dispose();
		}
		workItemSubscriptions.Clear();
		WorkItems.Clear();
	}

	private void ensureEmptyLines()
	{
		// Adds a row when fewer than two rows are blank. With 3 rows and 2 filled, 2 > 1, so a
		// fourth row is added; at most one row is added per call.
		if (WorkItems.Where(a => a.EmployeeId.HasValue).Count() > WorkItems.Count - 2)
		{
			addWorkLine();
		}
	}

	private void setStartTime(DateTime? time)
	{
		startTime = time;
		startText = startTime.HasValue ? startTime.Value.ToString("dd/MM/yyyy HH:mm:ss") : "";
		// text version of the parameter might be less than the actual time. in this case
		// the text gets fixed
		setWorkHours();
		raise();
	}

	private void setFinishTime(DateTime? time)
	{
		finishTime = time;
		finishText = finishTime.HasValue ? finishTime.Value.ToString("dd/MM/yyyy HH:mm:ss") : "";
		// text version of the parameter might be less than the actual time. in this case
		// the text gets fixed
		setWorkHours();
		raise();
	}

	private void setLunchTime(float? lunch)
	{
		lunchTime = lunch;
		lunchText = lunchTime.HasValue ? (lunchTime.Value * 60).ToString("0") : "";
		// text version of the parameter might be less than the actual time. in this case
		// the text gets fixed
		setWorkHours();
		raise();
	}

	private void setStartText(string stime)
	{
		// In these custom formats "/" and ":" are the current culture's separators, and the text
		// is also formatted with the current culture, so displayed text parses back.
		if (DateTime.TryParseExact(stime, timeFormats, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime time))
		{
			startTime = time;
		}
		else
		{
			startTime = null;
		}
		startText = startTime?.ToString("dd/MM/yyyy HH:mm:ss");
		// text version of the parameter might be less than the actual time. in this case
		// the text gets fixed
		setWorkHours();
		raise();
	}

	private void setFinishText(string stime)
	{
		if (DateTime.TryParseExact(stime, timeFormats, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime time))
		{
			finishTime = time;
		}
		else
		{
			finishTime = null;
		}
		finishText = finishTime.HasValue ? finishTime.Value.ToString("dd/MM/yyyy HH:mm:ss") : "";
		// text version of the parameter might be less than the actual time. in this case
		// the text gets fixed
		setWorkHours();
		raise();
	}

	private void setLunchText(string stime)
	{
		if (float.TryParse(stime, out float time))
		{
			// Values under 5 are read as hours, others as minutes. "1" gives 1 hour shown as "60";
			// "30" gives 0.5 hours shown as "30". The text is always displayed in minutes.
			if (time < 5)
			{
				lunchTime = time;
			}
			else
			{
				lunchTime = time / 60;
			}
		}
		else
		{
			lunchTime = null;
		}
		lunchText = lunchTime.HasValue ? (lunchTime.Value * 60).ToString("0") : "";
		// text version of the parameter might be less than the actual time. in this case
		// the text gets fixed
		setWorkHours();
		raise();
	}

	private void setWorkHoursText(string stime)
	{
		// Typing work hours moves the finish time rather than the hours themselves. A failed parse
		// leaves workHours null, which clears the finish time.
		if (double.TryParse(stime, out double time))
		{
			workHours = time;
		}
		else
		{
			workHours = null;
		}
		workHoursText = workHours.HasValue ? workHours.Value.ToString("0.00") : "";
		// text version of the parameter might be less than the actual time. in this case
		// the text gets fixed
	   setFinishTime();
		raise();
	}

	private void setWorkHours()
	{
		workHours = null;
		if (startTime.HasValue && finishTime.HasValue)
		{
			// For example, 07:00 to 16:00 is 9 hours minus 0.5 lunch, shown as "8.50"; a missing
			// lunch counts as zero.
			workHours = ((finishTime.Value - startTime.Value).TotalHours - lunchTime.GetValueOrDefault());
		}

		workHoursText = workHours.HasValue ? workHours.Value.ToString("0.00") : "";
		// Only WorkHoursText is raised here; every caller follows with raise for the rest.
		RaisePropertyChanged(nameof(WorkHoursText));
	}

	private void setFinishTime()
	{
		finishTime = null;
		if (startTime.HasValue && workHours.HasValue)
		{
			// This is the inverse of setWorkHours: 07:00 plus 0.5 lunch plus 8.5 hours gives
			// 16:00. A missing start or missing hours clears the finish, which CanSave then
			// rejects.
			var dt = startTime.Value;
			dt = dt.AddHours(lunchTime.GetValueOrDefault());
			finishTime = dt.AddHours(workHours.Value);
		}

		finishText = finishTime.HasValue ? finishTime.Value.ToString("dd/MM/yyyy HH:mm:ss") : "";
		RaisePropertyChanged(nameof(FinishText));
	}

	/// <summary>
	/// Raises all four texts because any setter can change derived values, then lets the save
	/// command re-evaluate CanSave.
	/// </summary>
	private void raise() 
	{
		RaisePropertyChanged(nameof(StartText));
		RaisePropertyChanged(nameof(LunchText));
		RaisePropertyChanged(nameof(FinishText));
		RaisePropertyChanged(nameof(WorkHoursText));

		SaveWorkCommand.RaiseCanExecuteChanged();
	}
}
