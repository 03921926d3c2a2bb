/*
 * Converts between the big-endian binary fields of the transport format and .NET values: 2- and
 * 4-byte integers, base-16 floating point doubles and header date-time text. It also strips NUL
 * characters from strings.
 */
using System;
using System.Globalization;
using System.Linq;

//https://support.sas.com/content/dam/SAS/support/en/technical-papers/record-layout-of-a-sas-version-5-or-6-data-set-in-sas-transport-format.pdf
namespace ZALVAVIA.eValidator.Xpt
{
    public static class XptDataConverter
    {
        private const int IbmBase = 16;
        private const byte ExponentBias = 64;

        public static DateTime ConvertToDateTime(string dateTimeString)
        {
            // Expects a two-digit day, a three-letter month and a two-digit year, then the time
            // after a colon, with English month names from the invariant culture.
            return DateTime.ParseExact(dateTimeString, "ddMMMyy:HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string ConvertFromDateTime(DateTime date)
        {
            // The invariant culture writes the month in mixed case, so the text is upper-cased to
            // give forms such as JAN.
            return date.ToString("ddMMMyy:HH:mm:ss", CultureInfo.InvariantCulture).ToUpperInvariant();
        }

        public static short ConvertToShort(byte[] bytes, int startIndex)
        {
            // The two bytes are swapped before BitConverter reads them, which turns big-endian
            // input into host order on a little-endian machine, so bytes 01 02 give 258.
            return BitConverter.ToInt16(new[] {bytes[startIndex + 1], bytes[startIndex]}, 0);
        }

        public static byte[] ConvertFromShort(short value)
        {
            var valueBytes = BitConverter.GetBytes(value);
            return (new[] { valueBytes[1], valueBytes[0]});
        }

        public static int ConvertToInt(byte[] bytes, int startIndex)
        {
            return BitConverter.ToInt32(
                new[] {bytes[startIndex + 3], bytes[startIndex + 2], bytes[startIndex + 1], bytes[startIndex]}, 0);
        }

        public static byte[] ConvertFromInt(int value)
        {
            var valueBytes = BitConverter.GetBytes(value);
            return (new[] { valueBytes[3], valueBytes[2], valueBytes[1], valueBytes[0] });
        }

        /// <summary>
        /// Reads a base-16 float. The first byte holds the sign bit and an exponent biased by 64,
        /// and the other bytes hold a fraction read as an integer over 2^56. A shorter length
        /// leaves the trailing bytes zero. For example, 41 10 00 gives exponent 1 and fraction
        /// 2^52/2^56 = 1/16, so the value is 16 × 1/16 = 1.0.
        /// </summary>
        public static double ConvertToDouble(byte[] bytes, int startIndex, int length)
        {
            int sign;
            int exponent;
            double doubleMantissa;
            byte[] tempBytes = new byte[8];

            for (var i = 0; i < length; i++)
            {
                tempBytes[i] = bytes[startIndex + i];
            }

            sign = tempBytes[0] >> 7 == 1 ? -1 : 1;
            exponent = (tempBytes[0] & 0x7F) - ExponentBias;
            // Clearing the sign and exponent byte leaves only the fraction bytes for the integer
            // read.
            tempBytes[0] = 0;

            doubleMantissa =
                BitConverter.ToInt64(tempBytes.Reverse().ToArray(), 0) / Math.Pow(2, 56);

            return sign * doubleMantissa * Math.Pow(IbmBase, exponent);
        }

        public static byte[] ConvertFromDouble(double value)
        {
            byte[] bytes = new byte[8];
            if (value == 0d)
                return (bytes);

            if (value < 0)
                bytes[0] = 0b10000000;

            var absValue = Math.Abs(value);
            // Exponent is chosen so the fraction falls in [1/16, 1), e.g. 1.0 gives exponent 1 and
            // fraction 0.0625.
            var exponent = (int) Math.Floor(Math.Log(absValue, IbmBase)) + 1;
            // Catches Math.Log rounding an exact power of 16 down, which would otherwise leave a
            // fraction of 1 or more.
            if (absValue >= Math.Pow(IbmBase, exponent))
                exponent++;

            var value4Ibm = absValue / Math.Pow(IbmBase, exponent);
            var value4Mantissa = value4Ibm * Math.Pow(2.0, 56);

            // The fraction is below 2^56, so its highest byte is zero. Its lower seven bytes go in
            // reverse into bytes 1 to 7, big-endian, and the cast drops any bits beyond 56.
            var mantissaBytes = BitConverter.GetBytes((Int64) value4Mantissa);
            bytes[7] = mantissaBytes[0];
            bytes[6] = mantissaBytes[1];
            bytes[5] = mantissaBytes[2];
            bytes[4] = mantissaBytes[3];
            bytes[3] = mantissaBytes[4];
            bytes[2] = mantissaBytes[5];
            bytes[1] = mantissaBytes[6];

            var exponentSetter = exponent + ExponentBias;
            // ORing keeps the sign bit set earlier, and for 1.0 the byte becomes 64 + 1 = 0x41.
            bytes[0] |= (byte) exponentSetter;

            return bytes;
        }

        public static string RemoveNullCharacters(string source)
        {
            return source.Replace("\0", "");
        }
    }
}
