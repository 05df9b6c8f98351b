/*
 * Writes an object of any type to a memory stream, string or byte array, and reads objects back
 * from bytes or a stream.
 */
using System.IO;

namespace ObmeLia.Utilities.Services
{
    public interface ISerializeService
    {
        MemoryStream WriteObjectToMemoryStream<T>(T data);
        string WriteObjectToString<T>(T data);
        byte[] WriteObjectToArray<T>(T data);
        T ReadObjectFromBytes<T>(byte[] data);
        T ReadObjectFromStream<T>(Stream stream);
    }
}
