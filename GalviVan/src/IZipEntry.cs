/*
 * One entry in a zip archive, opened as a stream.
 */
namespace GalviVan
{
    using System.IO;
    
    public interface IZipEntry
    {
        Stream Open();
    }

}
