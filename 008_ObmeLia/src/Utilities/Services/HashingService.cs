/*
 * Hashes streams or byte arrays with one SHA-256 instance that is created once for each service
 * object. It also turns a hex string into bytes through Convert.FromHexString, which throws on odd
 * length or non-hex characters.
 */
using System.Security.Cryptography;

namespace ObmeLia.Utilities.Services
{

    public class HashingService : IHashingService
    {
        private readonly SHA256 Sha256;

        public HashingService()
        {
            this.Sha256 = SHA256.Create();
        }

        public byte[] ComputeSha256Hash(Stream stream)
        {
            return this.Sha256.ComputeHash(stream);
        }

        public byte[] ComputeSha256Hash(byte[] input)
        {
            return this.Sha256.ComputeHash(input);
        }

        public byte[] ConvertShaStringToBytes(string shaString)
        {
            return Convert.FromHexString(shaString);
        }   
    }
}
