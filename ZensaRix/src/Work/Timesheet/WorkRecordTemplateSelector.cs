/*
 * Chooses a timesheet row's template from its TimesheetRecordVM flags, checked in order: editing,
 * then deleted, then the read-only template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Yummy.WpfShell.UICore;

using Yummy.Work;

namespace ZensaRix.Work.Timesheet
{
    public class WorkRecordTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var vwr = item as TimesheetRecordVM;
            var element = container as FrameworkElement;

            // Editing is tested first, so a deleted record still being edited shows the edit
            // template.
            if (vwr.IsEditing)
                return element.FindResource("editWorkRecordTemplate") as DataTemplate;

            else if (vwr.Deleted)
                return element.FindResource("deletedWorkRecordTemplate") as DataTemplate;

            else
                return element.FindResource("readWorkRecordTemplate") as DataTemplate;
        }
    }
}
