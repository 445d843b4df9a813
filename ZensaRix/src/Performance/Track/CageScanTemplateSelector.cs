/*
 * Chooses the weigh template for CageWeighDisplay items and the scan template for all other items,
 * looking both up as resources from the container element.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.Performance.Track
{
  public class CageScanTemplateSelector : DataTemplateSelector
  {
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      var fe = container as FrameworkElement;
      if ((item as Yummy.Picking.CageScanDisplay) is Yummy.Picking.CageWeighDisplay)
        return fe.FindResource("CageWeighTemplate") as DataTemplate;
      else
        return fe.FindResource("CageScanTemplate") as DataTemplate;
    }
  }
}
