/*
 * Persists one date and reads it back as a nullable DateTime.
 */
using System;
using Microsoft.Win32;

namespace ObmeLia.Utilities.Timers
{
    public interface IDateTimeStorage
    {
        DateTime? GetDate();

        void SetDate(DateTime date);
    }
}
