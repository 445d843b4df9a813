using System.Windows;
using System.Windows.Controls;
using System.Xaml;
using Yummy.Sales;

namespace ZensaRix.Sales;

// Template selector for the list of tray-price rows.
// Returns editTrayPricingTemplate when the row is in edit mode,
// readTrayPricingTemplate otherwise.
public class TrayPricingTemplateSelector : DataTemplateSelector
{
    public override DataTemplate? SelectTemplate(object item,
                                                 DependencyObject container)
    {
        var vm = item as TrayPricingVM;
        var element = container as FrameworkElement;
        // Both keys are looked up from the container upward, so the templates must be defined in
        // the list's resources or above.
        return vm.IsEditing
            ? element.FindResource("editTrayPricingTemplate") as DataTemplate
            : element.FindResource("readTrayPricingTemplate") as DataTemplate;
    }
}
