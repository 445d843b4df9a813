using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FMS;

/// <summary>
/// Turns a resource key held as a string (a screen's IconId, e.g. "strawberryBrush") into the
/// application resource of that key; null when there is none.
/// </summary>
public class ResourceKeyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is string key ? Application.Current.TryFindResource(key) : null;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        Binding.DoNothing;
}
