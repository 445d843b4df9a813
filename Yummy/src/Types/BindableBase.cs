/*
 * Base class for data-binding objects. Derived property setters call SetProperty, which stores a
 * new value and raises PropertyChanged with the caller's member name, but only when the value
 * actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Yummy.Types;

public class BindableBase( ) : INotifyPropertyChanged
{
  public event PropertyChangedEventHandler? PropertyChanged;

  protected virtual void OnPropertyChanged( [CallerMemberName] string? propertyName = null )
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }

  /// <summary>
  /// This raises the same event as OnPropertyChanged, but SetProperty calls only OnPropertyChanged,
  /// so overriding this method does not change what SetProperty does.
  /// </summary>
  protected virtual void RaisePropertyChanged( [CallerMemberName] string? propertyName = null )
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }

  protected virtual bool SetProperty<T>( ref T storage, T value, [CallerMemberName] string propertyName = "" )
  {
    // Equal values return false and raise nothing.
    if ( EqualityComparer<T>.Default.Equals(storage, value) ) return false;
    storage = value;
    OnPropertyChanged(propertyName);
    return true;
  }
}
