/*
 * Epoch time helpers: they take seconds in but report milliseconds out.
 */
using System;

namespace ObmeLia.Utilities.Services
{
    public interface ITimeService
    {
        DateTime DateTimeFromEpoch(long seconds);

        long MillisSinceEpoch();
    }
}
