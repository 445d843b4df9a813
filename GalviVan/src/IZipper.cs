/*
 * Exposes a zip archive's entries as a sequence of IZipEntry.
 */
namespace GalviVan
{
    using System.Collections.Generic;
    
    public interface IZipper
    {
        IEnumerable<IZipEntry> Entries { get; }
    }

}
