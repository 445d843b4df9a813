/*
 * Chooses each packer row's template: it climbs from the container to its ListBoxItem, then to the
 * ancestor named mainGrid, whose DataContext is read as a PissuSheetViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using GalviVan;
using Yummy.WpfShell.UICore;

namespace ZensaRix.Work.PunnetIssue
{
    public class PackerPissuTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            var listBoxItem = VisualTools.FindTemplatedParent<System.Windows.Controls.ListBoxItem>(element);
            var page = VisualTools.FindAncestor( (FrameworkElement)listBoxItem , "mainGrid");
            var vm = page.DataContext as PissuSheetViewModel;

            // Only the sheet's current DataCV item gets the edit template; any other row, or a
            // DataContext of another type, gets the plain one.
            if (vm != null && vm.DataCV.CurrentItem == item)
                return element.FindResource("PackerPissuEditTemplate") as DataTemplate;
            else
                return element.FindResource("PackerPissuTemplate") as DataTemplate;
        }
    }
}
