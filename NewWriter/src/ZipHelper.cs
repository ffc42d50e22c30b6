/*
 * Turns text into GZip-compressed Base64 and back, using UTF-8 at both ends, so a string survives
 * the round trip.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace NewWriter
{
    public class ZipHelper
    {
        /// <summary>
        /// 字符串GZip压缩后转为Base64
        /// </summary>
        public static string GZipCompressString(string strText)
        {
            byte[] data = Encoding.UTF8.GetBytes(strText);
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(ms, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }
                // The GZipStream is disposed before ToArray, so its last block and footer are
                // already in ms.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string GZipDecompressString(string strBase64)
        {
            // Bad Base64 throws FormatException; valid Base64 that is not GZip data throws
            // InvalidDataException when read.
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(strBase64)))
            using (GZipStream gzip = new GZipStream(ms, CompressionMode.Decompress))
            using (StreamReader sr = new StreamReader(gzip, Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
