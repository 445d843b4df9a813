/*
 * Contract for a module whose only member loads it asynchronously.
 */
namespace ZensaRix.Barcodes
{
    public interface IBarcodeModule
    {
        Task LoadAsync();
    }
}
