/*
 * Returns the signature catalogs found for a file name, as strings.
 */
using System.Collections.Generic;

namespace ObmeLia.Utilities
{
    public interface IFileSignatureCatalogLocator
    {
        List<string> FindCatalogs(string fileName);
    }
}
