/*
 * Edits and saves two auto-lunch settings: a minimum number of worked hours and a lunch length,
 * which it then applies to timesheet rows. Values load from the local user config through
 * setDefaults, with built-in defaults as a fallback. Each setter keeps a numeric field and its
 * display text in step, then calls raise to refresh the bindings and the save command. SaveCommand
 * writes both values under the two key constants, shows progress through Message and IsSaving, and
 * reports completion on Saved. CookLunch is static, so callers pass in the lunch length and the
 * hours threshold.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Windows;
using Yummy.App;
using Yummy.Employees;
using Yummy.Types;
using Yummy.Work;
using System.Data;
using System.Linq;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;


namespace ZensaRix.Work.Timesheet
{
	public class FunctionLunchViewModel : Yummy.Types.BindableBase
	{

		public FunctionLunchViewModel()
		{
			// SaveCommand must exist before setDefaults runs, because the setters it calls end in
			// raise, which calls SaveCommand.RaiseCanExecuteChanged.
			SaveCommand = new DelegateCommand(ExecuteSave, CanSave);
			setDefaults(DateTime.Today);
			message = "Error: An error occured while sending the request. If you want to send the request properly, you should get serious about it.";

		}

		public FunctionLunchViewModel(IMessageStream stream, FarmAppSettings appSettings, IAppConfig localUserConfig)
		{
			this.messageStream = stream;
			this.appSettings = appSettings;
			this.localUserConfig = localUserConfig;
			SaveCommand = new DelegateCommand(ExecuteSave, CanSave);
			setDefaults(DateTime.Today);
			raise();
		}

		private readonly FarmAppSettings appSettings;

		private readonly IMessageStream messageStream;

		private readonly IAppConfig localUserConfig;

		public string MinimumHoursText
		{
			get => minimumHoursText;
			set => setMinimumHoursText(value);
		}

		public string LunchText
		{
			get => lunchText;
			set => setLunchText(value);
		}

		public string Message
		{
			get => message;
			set
			{
				message = value;
				RaisePropertyChanged(nameof(Message));
				// GotMessage is derived from message, so it has to be announced again whenever
				// Message changes.
				RaisePropertyChanged(nameof(GotMessage));
			}
		}

		public bool GotMessage => !string.IsNullOrEmpty(message);

		public bool IsSaving
		{
			get => this.isSaving;
			set
			{
				this.isSaving = value;
				RaisePropertyChanged(nameof(IsSaving));
			}
		}

		/// <summary>
		/// Exposes the subject only as an observable, so subscribers can hear about a finished save
		/// but cannot push values into it.
		/// </summary>
		public IObservable<bool> Saved { get =>  savedSubject.AsObservable();}

		public DelegateCommand SaveCommand { get; private set; }

		/// <summary>
		/// Saving is blocked while a save is running, or while either box holds text that failed to
		/// parse, because the parsing setters set the field to null in that case.
		/// </summary>
		private bool CanSave()
		{
			if (IsSaving)
				return false;

			if (!minimumHours.HasValue)
				return false;

			if (!lunchTime.HasValue)
				return false;

			return true;
		}

		private async void ExecuteSave()
		{
			Message = "Saving settings...";
			IsSaving = true;
			if (!minimumHours.HasValue)
				return;
			if (!lunchTime.HasValue)
				return;

			// Now that IsSaving is true, raise makes the command query CanSave again, which
			// disables the command for the rest of the save.
			raise();

			localUserConfig.Set(AutoLunchMinimumHours, minimumHours.Value);
			localUserConfig.Set(AutoLunchLunchTime, lunchTime.Value);
			await localUserConfig.Save();
			await Task.Delay(800);

			Message = "Saved";
			IsSaving = false;
			await Task.Delay(500);
			Message = null;
			raise();

			savedSubject.OnNext(true);

		}

		public void Load(DateTime workDate)
		{
			setDefaults(workDate);
			raise();
		}

		private void setDefaults(DateTime day)
		{
			// Falls back to 7 hours and 0.5 hours (30 minutes) when the config lookup gives null,
			// which includes the case where no config was supplied.
			this.setMinimumHours(localUserConfig?.GetDouble(AutoLunchMinimumHours) ?? 7);
			this.setLunchTime(localUserConfig?.GetDouble(AutoLunchLunchTime) ?? 0.5);

		}

		private void setMinimumHours(double? time)
		{
			minimumHours = time;
			minimumHoursText = minimumHours.HasValue ? minimumHours.Value.ToString("0.0") : "";
			raise();
		}

		private void setLunchTime(double? lunch)
		{
			lunchTime = lunch;
			// Lunch is stored in hours but shown in whole minutes, so 0.5 is shown as 30.
			lunchText = lunchTime.HasValue ? (lunchTime.Value * 60).ToString("0") : "";
			raise();
		}

		private void setMinimumHoursText(string stime)
		{
			if (float.TryParse(stime, out float time))
			{
				minimumHours = time;
			}
			else
			{

				minimumHours = null;
			}
			// Formats the parsed value again so the text shows one decimal place: typing 8
			// displays 8.0. Text that does not parse clears both the field and the text.
			this.minimumHoursText = minimumHours == null ? null : minimumHours.Value.ToString("0.0");
			raise();
		}

		private void setLunchText(string stime)
		{
			if (float.TryParse(stime, out float t))
			{
				// Values under 5 are read as hours and anything else as minutes. Typing 0.75 keeps
				// 0.75 hours, and typing 45 becomes 0.75 hours; both display as 45.
				if (t < 5)
					lunchTime = t;
				else
					lunchTime = t / 60;
			}
			else
			{
				lunchTime = null;
			}

			lunchText = lunchTime.HasValue ? (lunchTime.Value * 60).ToString("0") : "";
			raise();
		}

		private void raise()
		{
			RaisePropertyChanged(nameof(MinimumHoursText));
			RaisePropertyChanged(nameof(LunchText));
			SaveCommand.RaiseCanExecuteChanged();
		}

		public static bool CookLunch(IEnumerable<TimesheetRecordVM> workSheet, double lunch, double minHours,
			out LunchSetEvent e)
		{
			// A row qualifies if it has both times set, no lunch yet, and at least minHours
			// worked. ToArray fixes this set before SetLunch changes LunchTime on the rows.
			var rows = workSheet
				.Where(a => a.StartTime != null)
				.Where(a => a.FinishTime != null)
				.Where(a => a.LunchTime == 0)
				.Where(a => a.HoursWorked >= minHours)
				.ToArray();

			var l = rows.Length;
			var list = new int[l];

			for (var i = 0; i < l; i++)
			{
				var a = rows[i];
				a.SetLunch((float)lunch);
				list[i] = a.TimesheetConsolidatedId;
			}

			// Returns false with e null when no row qualified. Otherwise the event carries a new
			// Guid, the lunch length, and the TimesheetConsolidatedId of every updated row.
			if (list.Length > 0)
				e = new LunchSetEvent(Guid.NewGuid(), (float)lunch, list, 30);
			else
				e = null;

			return e != null;
		}

		private string minimumHoursText;

		private string lunchText;

		private double? minimumHours;

		private double? lunchTime;

		public const string AutoLunchMinimumHours = "AutoLunch.MinimumHours";

		public const string AutoLunchLunchTime = "AutoLunch.LunchTime";

		private Subject<bool> savedSubject = new Subject<bool>();


		private string message;

		private bool isSaving;
	}
}
