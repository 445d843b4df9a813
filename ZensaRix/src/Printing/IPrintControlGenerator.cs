/*
 * Supplies printable WPF elements one page at a time, with PageCount giving the total.
 */
using System.Windows;

namespace ZensaRix.Printing
{
    public interface IPrintControlGenerator
    {
        UIElement GetPage(int pageNumber);

        int PageCount { get; }
    }
}
