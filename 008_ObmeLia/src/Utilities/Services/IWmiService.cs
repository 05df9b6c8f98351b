/*
 * Runs a WMI query against a scope and returns a list of string dictionaries for the requested
 * keys; the async overload also accepts a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ObmeLia.Utilities.Services
{
    public interface IWmiService
    {
        List<Dictionary<string, string>> RetrieveValuesFromWmi(string scope, string query, List<string> keysToRetrieve);

        Task<List<Dictionary<string, string>>> RetrieveValuesFromWmiAsync(string scope, string query, List<string> keysToRetrieve, CancellationToken cancellationToken);
    }
}
