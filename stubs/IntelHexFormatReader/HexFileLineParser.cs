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
            byte[] raw = new byte[line.Length / 2];
            byte sum = 0;
            bool valid = line.Length >= 11 && line.Length % 2 == 1 && line[0] == ':';

            for (int i = 0; valid && i < raw.Length; i++)
            {
                valid = byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out raw[i]);
                sum += raw[i];
            }

            // the byte count must fit the line and the checksum make the sum of all bytes 0
            if (!valid || raw[0] != raw.Length - 5 || sum != 0)
            {
                throw new FormatException("Not a valid Intel HEX record: " + line);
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
        public RecordType RecordType;
        public int Address;
        public byte[] Bytes;
    }

    public enum RecordType
    {
        Data,
        EndOfFile,
        ExtendedSegmentAddress,
        StartSegmentAddress,
        ExtendedLinearAddress,
        StartLinearAddress
    }
}
