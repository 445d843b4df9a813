/*
 * Supplies an IZipper with no entries, returning a new empty array on every access.
 */
using System.Collections.Generic;
using GalviVan;

namespace ZensaRix.Utils
{
    public class NullZipper : IZipper
    {
        public IEnumerable<IZipEntry> Entries => new IZipEntry[0];
    }
}
