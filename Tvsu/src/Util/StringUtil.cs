using Tvt.Util;

namespace Tvsu.Util
{
    public static class StringUtil
    {
        /// <summary>True when the file's CRC-32 is the 8 hex digits given; a file without a CRC passes.</summary>
        public static bool CheckFileCRC(string file, string crc)
        {
            return string.IsNullOrEmpty(crc) || CrcGenerator.ValidateCrc(file, crc, true);
        }
    }
}
