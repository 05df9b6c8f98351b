using System;
using System.Security.Cryptography;

namespace ObmeLia.StringRandomizationUtility
{
    /// <summary>
    /// Random identifiers for messages and connections.
    /// </summary>
    public static class Randomizer
    {
        /// <summary>
        /// A random 64-bit value as 16 lowercase hex digits.
        /// </summary>
        public static string GenerateRandomUint64Hex()
        {
            return BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(sizeof(ulong))).ToString("x16");
        }
    }
}
