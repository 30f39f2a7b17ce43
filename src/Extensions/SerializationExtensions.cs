using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Extensions
{
    /// <summary>
    /// The form in which the installer stores objects in the registry and in install.registry:
    /// BinaryFormatter, optionally GZip-compressed, as Base64.
    /// </summary>
    public static class SerializationExtensions
    {
        public static string SerializeToEncodedString<T>(this T value, bool compressed)
        {
            using (var buffer = new MemoryStream())
            {
                // leaveOpen keeps the buffer usable. Disposing the GZip stream writes its last
                // block, so ToArray must run after the inner using.
                using (var stream = compressed ? new GZipStream(buffer, CompressionMode.Compress, true) : (Stream)buffer)
                {
                    new BinaryFormatter().Serialize(stream, value);
                }

                return Convert.ToBase64String(buffer.ToArray());
            }
        }

        public static T DeserializeFromEncodedString<T>(this string encodedString, bool compressed)
        {
            // compressed must match how the string was written, or reading fails. Text that is not
            // Base64 throws FormatException.
            using (var buffer = new MemoryStream(Convert.FromBase64String(encodedString)))
            using (var stream = compressed ? new GZipStream(buffer, CompressionMode.Decompress) : (Stream)buffer)
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
