/*
 * Exposes the system clock's current UTC time through IDateTimeProvider.
 */
using System;

namespace ObmeLia.Utilities
{
    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime UtcNow => DateTime.UtcNow;
    }
}
