/*
 * Process access rights as bit flags; only limited information querying is defined.
 */
using System;

namespace ObmeLia.Enums
{
    [Flags]
    public enum ProcessAccessFlags : uint
    {
        QueryLimitedInformation = 0x1000
    }
}
