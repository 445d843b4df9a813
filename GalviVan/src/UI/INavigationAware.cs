/*
 * Receives navigation arrivals and departures and notice of which data type changed.
 */
using System;

namespace GalviVan.UI;

public interface INavigationAware
{
    string Title { get; }
    void OnNavigatedTo();
    void OnNavigatedFrom();
    void OnDataChanged(Type t);
}
