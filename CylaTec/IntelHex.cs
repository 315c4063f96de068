/*
 * Scans an Intel HEX file line by line, tracking the upper 16 address bits set by extended linear
 * address records. It returns the bytes of the first record whose full address equals 0x802FFF0,
 * wrapped as a version plus vendor and product IDs. An end-of-file record, the end of the stream
 * or a null path gives null. An unknown record type throws.
 */
using System;
using System.IO;
using IntelHexFormatReader;


namespace CylaTec
{
    public static class IntelHex
    {
        public static HexVersionWrapper GetBuildVersion(string pathToHexFile)
        {
            // Holds the upper address bits. It stays zero until an extended linear address record
            // sets it, so record addresses before one are used unchanged.
            uint baseAddress = 0;
            
            if (pathToHexFile != null)
            {
                using (StreamReader sr = new StreamReader(pathToHexFile))
                {

                    while (true)
                    {
                        string line = sr.ReadLine();

                        if (line == null)
                        {
                            break;
                        }

                        // Empty lines are skipped rather than parsed. The null check above is what
                        // ends the loop at the end of the stream.
                        if(string.IsNullOrEmpty(line))
                        {
                            continue;
                        }

                        IntelHexFormatReader.Model.IntelHexRecord record = IntelHexFormatReader.HexFileLineParser.ParseLine(line);

                        switch (record.RecordType)
                        {
                            case IntelHexFormatReader.Model.RecordType.EndOfFile:

                                // Reaching the end-of-file record without a match means no version
                                // structure, and any lines after it are not read.
                                return null;

                            // Example: data bytes 0x08 and 0x02 give 0x0802 << 16 = 0x08020000.
                            case IntelHexFormatReader.Model.RecordType.ExtendedLinearAddress:
                                // this is an address offset record so all address of the following
                                // records need to have this offset added
                                baseAddress = (((uint)record.Bytes[0] << 8) | record.Bytes[1]) << 16;
                                break;
                            case IntelHexFormatReader.Model.RecordType.StartLinearAddress:
                                // this is the entry point, not an address offset
                                break;

                            // These record types leave the base address unchanged but still go
                            // through the address check below.
                            case IntelHexFormatReader.Model.RecordType.Data:
                            case IntelHexFormatReader.Model.RecordType.ExtendedSegmentAddress:
                            case IntelHexFormatReader.Model.RecordType.StartSegmentAddress:
                                break;

                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // Example: a base of 0x08020000 plus a record address of 0xFFF0 gives
                        // 0x0802FFF0, which matches.
                        if ((baseAddress + record.Address) == 0x802FFF0)
                        {
                            // we found the Version structure
                            return new HexVersionWrapper(record.Bytes);

                        }

                    }
                }

            }

            return null;
        }
        
        /// <summary>
        /// Built from the matching record's bytes. VID and PID keep their initial values unless the
        /// record holds at least eight bytes.
        /// </summary>
        public class HexVersionWrapper
        {
            public Version version;
            public int VID = 1155;
            public int PID = 41584;

            internal HexVersionWrapper(byte[] bytes)
            {
                // The first four bytes become major, minor, build and revision, so a record
                // shorter than four bytes throws here.
                version = new Version(bytes[0], bytes[1], bytes[2], bytes[3]);

                if(bytes.Length >= 8)
                {
                    // The IDs are stored low byte first: if bytes 4 and 5 are 0x34 and 0x12, VID
                    // becomes 0x1234. Bytes 6 and 7 form PID the same way.
                    VID = ((bytes[5] & 0xff) << 8);
                    VID |= bytes[4];

                    PID = ((bytes[7] & 0xff) << 8);
                    PID |= bytes[6];
                }
            }
        }


    }
}
