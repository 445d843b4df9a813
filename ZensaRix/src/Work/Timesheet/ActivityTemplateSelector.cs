/*
 * Chooses the row template for a timesheet activity. An activity with no category gets
 * "seriousActivityTemplate". When the shared StaticActivitiesActive list is null, or does not
 * contain the activity, the row gets the plain template. Otherwise a header template marks each
 * place where the category changes from the previous entry.
 */
using System;
using System.Windows.Controls;
using Yummy.Work;

namespace ZensaRix.Work.Timesheet;

public class ActivityTemplateSelector : DataTemplateSelector
{
	public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
	{
		TimesheetActivity timesheetActivity = item as TimesheetActivity;
		System.Windows.FrameworkElement frameworkElement = container as System.Windows.FrameworkElement;

		if (string.IsNullOrEmpty(timesheetActivity.Category))
		{
			return frameworkElement.FindResource("seriousActivityTemplate") as System.Windows.DataTemplate;
		}

		if (TimesheetViewModel.StaticActivitiesActive == null)
		{
			return frameworkElement.FindResource("plainActivityTemplate") as System.Windows.DataTemplate;
		}

		var idx = TimesheetViewModel.StaticActivitiesActive.IndexOf(timesheetActivity);
		if (idx == -1)
		{
			return frameworkElement.FindResource("plainActivityTemplate") as System.Windows.DataTemplate;
		}

		// Index 0, or a category different from the entry before it, starts a group. For
		// categories A, A, B the rows get headered, plain, headered.
		if ((idx == 0) || TimesheetViewModel.StaticActivitiesActive[idx - 1].Category != timesheetActivity.Category)
		{
			return frameworkElement.FindResource("headeredActivityTemplate") as System.Windows.DataTemplate;
		}

		return frameworkElement.FindResource("plainActivityTemplate") as System.Windows.DataTemplate;
	}

}
