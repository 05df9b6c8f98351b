using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace ObmeLia.Utilities.Services
{
    public class WmiService : IWmiService
    {
        /// <summary>
        /// A missing property, or one holding null, is given as null. A ManagementException (for
        /// example ErrorCode InvalidNamespace) reaches the caller.
        /// </summary>
        public List<Dictionary<string, string>> RetrieveValuesFromWmi(string scope, string query, List<string> keysToRetrieve)
        {
            var results = new List<Dictionary<string, string>>();
            using var searcher = new ManagementObjectSearcher(new ManagementScope(scope), new ObjectQuery(query));
            using var collection = searcher.Get();
            // Each object is disposed once its values are copied. The collection and the searcher
            // are disposed on return.
            foreach (var managementObject in collection)
            {
                using (managementObject)
                {
                    var row = new Dictionary<string, string>();
                    // Each row has one entry per requested key. A key listed twice just sets the
                    // same entry again.
                    foreach (var key in keysToRetrieve)
                    {
                        row[key] = managementObject.Properties[key]?.Value?.ToString();
                    }

                    results.Add(row);
                }
            }

            return results;
        }

        public Task<List<Dictionary<string, string>>> RetrieveValuesFromWmiAsync(string scope, string query, List<string> keysToRetrieve, CancellationToken cancellationToken)
        {
            // The token only stops the query from starting. Once running, the query runs to the
            // end.
            return Task.Run(() => RetrieveValuesFromWmi(scope, query, keysToRetrieve), cancellationToken);
        }
    }
}
