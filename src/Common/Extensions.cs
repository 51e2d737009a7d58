/*
 * String extensions turn text into Base64 of its GZip-compressed ASCII bytes, and turn such a
 * string back. Decompress undoes each step of Compress in reverse order, so the output of one is
 * valid input for the other.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace MirPlugin.Common
{
    public static class Extensions
    {
        private static ASCIIEncoding encoding = new ASCIIEncoding();

        public static string Compress(this string uncompressedString)
        {
            MemoryStream gzipStream = new MemoryStream();
            MemoryStream uncompressedStream = new MemoryStream(encoding.GetBytes(uncompressedString));
            // leaveOpen is true, so gzipStream stays usable after the GZipStream is disposed.
            // Disposing it writes the final compressed block, so ToArray must run after the using
            // block.
            using (GZipStream compressionStream = new GZipStream(gzipStream, CompressionMode.Compress, true))
            {
                uncompressedStream.CopyTo(compressionStream);
            }
            return System.Convert.ToBase64String(gzipStream.ToArray());
        }

        public static string Decompress(this string compressedString)
        {
                MemoryStream decompressedStream = new MemoryStream();
                // Convert.FromBase64String throws FormatException when the input is not valid
                // Base64.
                MemoryStream compressedStream = new MemoryStream(System.Convert.FromBase64String(compressedString));
                using (GZipStream decompressionStream = new GZipStream(compressedStream, CompressionMode.Decompress, false))
                {
                    decompressionStream.CopyTo(decompressedStream);
                }
                return encoding.GetString(decompressedStream.ToArray());
        }
    }
}
