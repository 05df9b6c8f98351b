using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// JSON through DataContractJsonSerializer, so the [DataContract]/[DataMember(Name = ...)] names
    /// of the models are the names on the wire. Objects are written as their runtime type.
    /// </summary>
    public class SerializeService : ISerializeService
    {
        private readonly DataContractJsonSerializerSettings _settings;

        public SerializeService() : this(new DataContractJsonSerializerSettings())
        {
        }

        public SerializeService(DataContractJsonSerializerSettings settings)
        {
            _settings = settings;
        }

        public MemoryStream WriteObjectToMemoryStream<T>(T data)
        {
            var stream = new MemoryStream();
            // Written as the runtime type, so a derived object's own members appear. For null,
            // typeof(T) is used.
            new DataContractJsonSerializer(data?.GetType() ?? typeof(T), _settings).WriteObject(stream, data);
            // Rewound so the caller reads from the start. The caller owns the stream and must
            // dispose it.
            stream.Position = 0;
            return stream;
        }

        public string WriteObjectToString<T>(T data)
        {
            // UTF-8 matches the serializer's default output encoding.
            return Encoding.UTF8.GetString(WriteObjectToArray(data));
        }

        public byte[] WriteObjectToArray<T>(T data)
        {
            using var stream = WriteObjectToMemoryStream(data);
            return stream.ToArray();
        }

        public T ReadObjectFromBytes<T>(byte[] data)
        {
            using var stream = new MemoryStream(data);
            return ReadObjectFromStream<T>(stream);
        }

        public T ReadObjectFromStream<T>(Stream stream)
        {
            // Read as T, not as the type that was written. Members outside T's contract are
            // skipped.
            return (T)new DataContractJsonSerializer(typeof(T), _settings).ReadObject(stream);
        }
    }
}
