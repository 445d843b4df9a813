using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Dorrafen.Report.Wpf;

/// <summary>
/// The aggregate a footer cell shows for its column.
/// </summary>
public enum FooterAggregate { None, Sum, Count, Average, Min, Max }

/// <summary>
/// Footer row of a DataGrid, placed in the grid's template: one cell per column, as wide as the
/// column, showing the aggregate its footer specification (Aggregate, Format) asks for over the
/// values the column's binding reads from the items. The grid tells it when items or the
/// horizontal scroll offset change.
/// </summary>
public class DataGridColumnFootersPresenter : StackPanel
{
    public static readonly DependencyProperty FooterSpecificationsProperty = DependencyProperty.Register(
        nameof(FooterSpecifications), typeof(IEnumerable), typeof(DataGridColumnFootersPresenter),
        new FrameworkPropertyMetadata(null, (d, e) => ((DataGridColumnFootersPresenter)d).Rebuild()));

    private readonly TranslateTransform scroll = new();

    public DataGridColumnFootersPresenter()
    {
        Orientation = Orientation.Horizontal;
        RenderTransform = scroll;
        Loaded += (s, e) => Rebuild();
    }

    /// <summary>
    /// One specification per column, in display order.
    /// </summary>
    public IEnumerable FooterSpecifications
    {
        get => (IEnumerable)GetValue(FooterSpecificationsProperty);
        set => SetValue(FooterSpecificationsProperty, value);
    }

    public void NotifyPropertyChanged(string propertyName) => Rebuild();

    public void NotifyPropertyChanged(DependencyObject d, string propertyName, DependencyPropertyChangedEventArgs e)
    {
        if (propertyName == "HorizontalScrollOffset90")
            scroll.X = -(double)e.NewValue;
        else
            Rebuild();
    }

    private void Rebuild()
    {
        Children.Clear();
        if (TemplatedParent is not DataGrid grid) return;

        // Room for the row headers, so the cells line up under their columns.
        var rowHeader = new Border();
        rowHeader.SetBinding(WidthProperty, new Binding(nameof(DataGrid.RowHeaderActualWidth)) { Source = grid });
        Children.Add(rowHeader);

        var specs = FooterSpecifications?.Cast<object>().ToArray() ?? [];
        var columns = grid.Columns.OrderBy(c => c.DisplayIndex).ToArray();
        for (int i = 0; i < columns.Length; i++)
        {
            var cell = new TextBlock { Margin = new Thickness(2, 0, 2, 0), Text = i < specs.Length ? Footer(grid, columns[i], specs[i]) : "" };
            var border = new Border { Child = cell };
            border.SetBinding(WidthProperty, new Binding(nameof(DataGridColumn.ActualWidth)) { Source = columns[i] });
            Children.Add(border);
        }
    }

    private static string Footer(DataGrid grid, DataGridColumn column, object spec)
    {
        var aggregate = (FooterAggregate)spec.GetType().GetProperty("Aggregate").GetValue(spec);
        var format = spec.GetType().GetProperty("Format")?.GetValue(spec) as string;
        if (aggregate == FooterAggregate.None || column is not DataGridBoundColumn { Binding: Binding { Path: { } path } })
            return "";

        var read = grid.Items.Cast<object>().Select(item => Read(item, path.Path)).Where(v => v != null).ToArray();
        var values = read.OfType<IConvertible>()
            .Where(v => v.GetTypeCode() is >= TypeCode.SByte and <= TypeCode.Decimal)
            .Select(v => v.ToDouble(CultureInfo.InvariantCulture))
            .ToArray();
        double result = aggregate switch
        {
            FooterAggregate.Sum => values.Sum(),
            FooterAggregate.Count => read.Length,
            FooterAggregate.Average => values.Length == 0 ? 0 : values.Average(),
            FooterAggregate.Min => values.Length == 0 ? 0 : values.Min(),
            _ => values.Length == 0 ? 0 : values.Max(),
        };
        return string.IsNullOrEmpty(format) ? result.ToString() : result.ToString(format);
    }

    /// <summary>
    /// Follows a dotted property path ("Pay.Gross") from the item.
    /// </summary>
    private static object Read(object item, string path)
    {
        foreach (var name in path.Split('.'))
            item = item?.GetType().GetProperty(name)?.GetValue(item);
        return item;
    }
}
