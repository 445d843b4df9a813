/*
 * Describes a navigable screen: order, category, code, title, icon, required permission, selection
 * state and view model, with property change notification.
 */
using System.ComponentModel;

namespace GalviVan.UI;

public interface IScreen : INotifyPropertyChanged
{
    int Order { get; }
    string Category { get; }
    string Code { get;  }
    string Title { get; }
    string IconId { get; }
    string Permission { get; }

    bool IsSelected { get; }
    INavigationAware ScreenViewModel { get; }
}
