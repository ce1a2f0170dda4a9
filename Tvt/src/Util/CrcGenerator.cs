/*
 * Computes the standard CRC-32 of a file and compares it with an expected value written as 8
 * uppercase hex digits. The lookup table of 256 entries is built once at class load. The file is
 * read in 64 KB blocks.
 */
using System;
using System.IO;

namespace Tvt.Util
{
    /// <summary>CRC-32 (IEEE, as zip uses it) of files, written as 8 hex digits.</summary>
    public static class CrcGenerator
    {
        private static readonly uint[] table = MakeTable();

        /// <summary>True when the file's CRC-32 is the one given.</summary>
        public static bool ValidateCrc(string file, string crc, bool ignoreCase)
        {
            // The expected value is trimmed. Crc emits uppercase, so "1a2b3c4d" matches only when
            // ignoreCase is true. A null crc never matches.
            return string.Compare(Crc(file), crc == null ? null : crc.Trim(), ignoreCase) == 0;
        }

        internal static string Crc(string file)
        {
            // The register starts with all bits set and is inverted at the end. For an empty file
            // the loop never runs, and the result is "00000000".
            uint crc = 0xFFFFFFFF;
            byte[] buffer = new byte[65536];
            using (FileStream stream = File.OpenRead(file))
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        crc = table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                    }
                }
            }
            return (crc ^ 0xFFFFFFFF).ToString("X8");
        }

        private static uint[] MakeTable()
        {
            uint[] result = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    // Shifts right with the reflected polynomial 0xEDB88320, giving a table for
                    // least-significant-bit-first processing.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                result[n] = c;
            }
            return result;
        }
    }
}
