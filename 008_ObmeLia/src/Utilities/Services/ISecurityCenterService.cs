/*
 * Returns a sequence of security center label strings.
 */
using System.Collections.Generic;

namespace ObmeLia.Utilities.Services
{
    public interface ISecurityCenterService
    {
        IEnumerable<string> GetSecurityCenterLabels();
    }
}
