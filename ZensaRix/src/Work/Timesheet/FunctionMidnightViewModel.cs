/*
 * Holds a maximum-hours setting and a work date, and turns two commands into notifications for
 * subscribers. Query and Match each save the maximum to the local user config, then push it
 * through RunQuery or RunMatch. Text typed into MaximumHoursText is parsed into a nullable value,
 * and both commands stay disabled while that value is null or IsWorking is set. raise refreshes
 * the text binding and the enabled state of both commands after each change.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Windows;
using Yummy.App;
using Yummy.Employees;
using Yummy.Types;
using System.Data;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Controls;

using System.Diagnostics.CodeAnalysis;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace ZensaRix.Work.Timesheet
{
	/// <summary>
	/// View model for finding shifts left open past midnight; the maximum hours persist under
	/// MidnightClockoffMaxHours, with a default of 20.
	/// </summary>
	public class FunctionMidnightViewModel : Yummy.Types.BindableBase
	{

		/// <summary>
		/// Without a config, the maximum falls back to 20. The message field is set directly, so
		/// GotMessage starts true without a change notification.
		/// </summary>
		public FunctionMidnightViewModel()
		{
			// Both commands share CanQuery, so they are enabled and disabled together.
			QueryCommand = new DelegateCommand(ExecuteQuery, CanQuery);
			MatchCommand = new DelegateCommand(ExecuteMatch, CanQuery);
			setDefaults(DateTime.Today);
			message = "Error: An error occured while sending the request. If you want to send the request properly, you should get serious about it.";

		}

		public FunctionMidnightViewModel(IMessageStream stream, FarmAppSettings appSettings, IAppConfig localUserConfig)
		{
			this.messageStream = stream;
			this.appSettings = appSettings;
			this.localUserConfig = localUserConfig;
			QueryCommand = new DelegateCommand(ExecuteQuery, CanQuery);
			MatchCommand = new DelegateCommand(ExecuteMatch, CanQuery);
			// The work date starts as today until Load supplies another.
			setDefaults(DateTime.Today);
			raise();
		}

		private readonly FarmAppSettings appSettings;

		private readonly IMessageStream messageStream;

		private readonly IAppConfig localUserConfig;

		public string MaximumHoursText
		{
			get => maximumHoursText;
			set => setMaximumHoursText(value);
		}

		public DateTime WorkDate => workDate;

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

		public bool IsWorking
		{
			get => this.isWorking;
			set
			{
				this.isWorking = value;
				RaisePropertyChanged(nameof(IsWorking));
			}
		}

		/// <summary>
		/// Subjects do not replay, so a subscriber added after a command has run misses that value.
		/// </summary>
		public IObservable<int> RunQuery { get => querySubject.AsObservable();}
		public IObservable<int> RunMatch { get => matchSubject.AsObservable();}

		public DelegateCommand MatchCommand { get; private set; }
		public DelegateCommand QueryCommand { get; private set; }

		private async void ExecuteQuery()
		{
			// Query and Match share IsWorking, so neither can start while the other runs. The
			// fixed delays keep the buttons disabled and the message visible, since the work
			// itself runs in subscribers.
			if (IsWorking)
				return;
			if (!maximumHours.HasValue)
				return;

			IsWorking = true;
			Message = "Searching ...";
			raise();

			localUserConfig.Set(MidnightClockoffMaxHours, maximumHours.Value);
			await localUserConfig.Save();
			// Subscribers receive the maximum truncated to whole hours, so 20.9 is sent as 20.
			querySubject.OnNext((int)maximumHours.Value);
			await Task.Delay(2000);

			IsWorking = false;
			raise();
			await Task.Delay(1000);
			Message = null;
			raise();


		}

		/// <summary>
		/// The same two checks are repeated at the start of both execute methods.
		/// </summary>
		private bool CanQuery()
		{
			if (IsWorking)
				return false;
			if (!maximumHours.HasValue)
				return false;
			return true;
		}

		private async void ExecuteMatch()
		{
			if (IsWorking)
				return;
			if (!maximumHours.HasValue)
				return;

			// IsWorking is set before raise, so both commands report themselves disabled.
			IsWorking = true;
			Message = "Matching ...";
			raise();

			localUserConfig.Set(MidnightClockoffMaxHours, maximumHours.Value);
			await localUserConfig.Save();
			// As with Query, the value is truncated to whole hours.
			matchSubject.OnNext((int)maximumHours.Value);
			await Task.Delay(2000);

			// Unlike Query, Match shows "Matched" for 800 ms before clearing the message.
			IsWorking = false;
			Message = "Matched";
			raise();
			await Task.Delay(800);
			Message = null;
			raise();
		}

		/// <summary>
		/// Changes only the work date; the stored maximum hours are kept.
		/// </summary>
		public void Load(DateTime workDate)
		{
			this.workDate = workDate;
			this.RaisePropertyChanged(nameof(WorkDate));
			raise();
		}

		private void setDefaults(DateTime day)
		{
			// A stored value wins; with no stored value or no config, 20 is used and shown as
			// "20.0".
			this.setMaximumHours(localUserConfig?.GetDouble(MidnightClockoffMaxHours) ?? 20);
			this.workDate = day;
			this.RaisePropertyChanged(nameof(WorkDate));
		}

		private void setMaximumHours(double? time)
		{
			maximumHours = time;
			// A null value shows as an empty string here, while setMaximumHoursText sets null for
			// unparseable input.
			maximumHoursText = maximumHours.HasValue ? maximumHours.Value.ToString("0.0") : "";
			raise();
		}


		private void setMaximumHoursText(string stime)
		{
			// Input such as "abc" leaves the maximum null and disables both commands. "12.34"
			// parses as a float and displays as "12.3".
			if (float.TryParse(stime, out float time))
			{
				maximumHours = time;
			}
			else
			{

				maximumHours = null;
			}
			this.maximumHoursText = maximumHours == null ? null : maximumHours.Value.ToString("0.0");
			raise();
		}

		/// <summary>
		/// Called after every value change so the bindings and the command states stay in step with
		/// maximumHours and IsWorking.
		/// </summary>
		private void raise()
		{
			RaisePropertyChanged(nameof(MaximumHoursText));
			QueryCommand.RaiseCanExecuteChanged();
			MatchCommand.RaiseCanExecuteChanged();
		}

		private string maximumHoursText;

		private double? maximumHours;

		public const string MidnightClockoffMaxHours = "MidnightClockoff.MaxHours";

		private Subject<int> querySubject = new Subject<int>();
		private DateTime workDate;
		private Subject<int> matchSubject = new Subject<int>();

		private string message;

		private bool isWorking;

	}
}
