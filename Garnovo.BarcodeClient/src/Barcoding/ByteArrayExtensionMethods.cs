/*
 * Adds an extension that unpacks a whole gzip byte array in memory and returns the unpacked bytes.
 */
using System.IO;
using System.IO.Compression;

namespace Garnovo.Barcoding
{
    public static class ByteArrayExtensionMethods
    {
        /// <summary>
        /// Unpacks gzip data.
        /// </summary>
        public static byte[] Decompress(this byte[] data)
        {
            // Input that is not gzip data throws InvalidDataException during the copy.
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
