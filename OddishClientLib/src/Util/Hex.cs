/*
 * Converts between hex text and bytes: "0A 1f" gives {0x0A, 0x1F} with spaces ignored. {10, 255}
 * gives "0aff", lowercase and without separators.
 */
using System;
using System.Text;

namespace OddishClientLib.Util
{
    public static class Hex
    {
        public static byte[] HexStringToByteArray(String value)
        {
            value = value.Replace(" ", "");
            byte[] bytes = new byte[value.Length / 2];
            for (int i = 0; i < value.Length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(value.Substring(i, 2), 16);
            }
            return bytes;
        }

        public static String ByteArrayToHexString(byte[] value)
        {
            // Reserves three characters per byte, though each byte adds only two.
            var hex = new StringBuilder(value.Length * 3);
            foreach (byte b in value)
            {
                hex.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            }
            return hex.ToString();
        }
    }
}
