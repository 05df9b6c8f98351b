/*
 * SHA-256 hashing of streams or byte arrays, plus parsing of a SHA string into bytes.
 */
using System.IO;

namespace ObmeLia.Utilities.Services
{
    public interface IHashingService
    {

        byte[] ComputeSha256Hash(Stream stream);

        byte[] ComputeSha256Hash(byte[] input);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="input"></param>
        /// <exception cref="FormatException"></exception>
        /// <returns></returns>
        byte[] ConvertShaStringToBytes(string input);
    }
}
