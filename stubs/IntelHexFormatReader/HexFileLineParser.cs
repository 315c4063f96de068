// Stand-in for the IntelHexFormatReader NuGet package, which no registry here serves: only what
// CylaTec's IntelHex calls.
using System;
using System.Globalization;
using IntelHexFormatReader.Model;

namespace IntelHexFormatReader
{
    public static class HexFileLineParser
    {
        /// <summary>
        /// Parses one ":LLAAAATT..CC" record; a line that is not a valid record throws.
        /// </summary>
        public static IntelHexRecord ParseLine(string line)
        {
            if (line.Length < 11 || line.Length % 2 == 0 || line[0] != ':')
            {
                throw new FormatException("Not an Intel HEX record: " + line);
            }

            byte[] raw = new byte[line.Length / 2];
            byte sum = 0;

            for (int i = 0; i < raw.Length; i++)
            {
                if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out raw[i]))
                {
                    throw new FormatException("Bad hex digits in record: " + line);
                }

                sum += raw[i];
            }

            if (raw[0] != raw.Length - 5)
            {
                throw new FormatException("Byte count doesn't fit the record: " + line);
            }

            if (sum != 0)
            {
                throw new FormatException("Wrong checksum in record: " + line);
            }

            byte[] bytes = new byte[raw[0]];
            Array.Copy(raw, 4, bytes, 0, bytes.Length);

            return new IntelHexRecord { RecordType = (RecordType)raw[3], Address = (raw[1] << 8) | raw[2], Bytes = bytes };
        }
    }
}

namespace IntelHexFormatReader.Model
{
    public class IntelHexRecord
    {
        public RecordType RecordType { get; set; }
        public int Address { get; set; }
        public byte[] Bytes { get; set; }
    }

    public enum RecordType
    {
        Data,
        EndOfFile,
        ExtendedSegmentAddress,
        StartSegmentAddress,
        ExtededLinearAddress,
        StartLinearAddress
    }
}
