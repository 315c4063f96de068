/*
 * Runs the built HexToDFUHelper.exe as a child process on small Intel HEX files. The tests check
 * its versioned copy of the hex, its .dfu and its signed XML, and they also call
 * IntelHex.GetBuildVersion directly. DoDFUFormTests reuses RunHexToDFUHelper. Each call makes a
 * fresh temporary folder, so runs never see each other's files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Xml;
using CylaTec;
using Xunit;

namespace Tests
{
    public class HexToDFUHelperTests
    {
        /// <summary>
        /// The base name of the .hex, .dfu and .xml files that HexToDFUHelper writes for version
        /// 1.2.3.4.
        /// </summary>
        internal const string Name = "Stainless Steel Logger Firmware v1.2.3.4";
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        static int Run(string file, string arguments, string directory)
        {
            // UseShellExecute must be false for EnvironmentVariables to take effect.
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { WorkingDirectory = directory, UseShellExecute = false };
            // with no display a MessageBox throws instead of waiting
            info.EnvironmentVariables.Remove("DISPLAY");

            using (Process process = Process.Start(info))
            {
                // Waits with no timeout, so a child process that hangs also hangs the test.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Runs the built HexToDFUHelper.exe in a new folder holding the signing certificate, on a
        /// hex whose 4-byte version record sits at 0x0802FFF0; returns the folder.
        /// </summary>
        internal static string RunHexToDFUHelper()
        {
            string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // The script runs in the new folder, so the certificate it makes is where
            // HexToDFUHelper will look.
            Assert.Equal(0, Run("sh", "\"" + Path.Combine(Bin, "make-signing-certificate.sh") + "\"", directory));
            // The first record sets the upper address to 0x0802, so the data 01 02 03 04 at 0xFFF0
            // lands at 0x0802FFF0. This gives version 1.2.3.4. The last record marks end of file.
            File.WriteAllText(Path.Combine(directory, "firmware.hex"), ":020000040802F0\n:04FFF0000102030403\n:00000001FF\n");
            Assert.Equal(0, Run(Path.Combine(Bin, "HexToDFUHelper.exe"), "firmware.hex", directory));
            return directory;
        }

        [Fact]
        public void MakesTheSignedUpdateFile()
        {
            string directory = RunHexToDFUHelper();
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(directory, Name + ".xml"));

            Assert.Equal(File.ReadAllBytes(Path.Combine(directory, "firmware.hex")), File.ReadAllBytes(Path.Combine(directory, Name + ".hex")));
            Assert.Equal("1.2.3.4", doc.SelectSingleNode("Update/Header/Revision").InnerText);
            // The record holds only four bytes, so these values are 0x0483 and 0xA270, written as
            // four hex digits.
            Assert.Equal("0483", doc.SelectSingleNode("Update/Header/Device/VID").InnerText);
            Assert.Equal("a270", doc.SelectSingleNode("Update/Header/Device/PID").InnerText);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(Path.Combine(directory, Name + ".dfu"))), doc.SelectSingleNode("Update/Firmware").InnerText);

            SignedXml signedXml = new SignedXml(doc);
            signedXml.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            // With no key given, CheckSignature takes the key from the signature's KeyInfo.
            Assert.True(signedXml.CheckSignature());

            // a hex under the versioned name stays; one cut off after the version makes no update
            string exe = Path.Combine(Bin, "HexToDFUHelper.exe");
            Assert.Equal(0, Run(exe, "\"" + Name + ".hex\"", directory));
            File.WriteAllText(Path.Combine(directory, "cut.hex"), ":020000040802F0\n:04FFF0000102030502\n:1000");
            Assert.NotEqual(0, Run(exe, "cut.hex", directory));
            // Only the .dfu from the first run remains: rerunning on the versioned hex made no
            // second name, and the cut file made no .dfu.
            Assert.Single(Directory.GetFiles(directory, "*.dfu"));
        }

        static IntelHex.HexVersionWrapper GetBuildVersion(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            // Returns null when the file yields no version record.
            return IntelHex.GetBuildVersion(path);
        }

        [Fact]
        public void IntelHexReadsTheVersionRecord()
        {
            // The bytes 01 02 03 04 give the version. Then 34 12 and 78 56 are read low byte
            // first, giving VID 0x1234 and PID 0x5678.
            IntelHex.HexVersionWrapper wrapper = GetBuildVersion(":020000040802F0", ":08FFF0000102030434127856EB");
            Assert.Equal(new Version(1, 2, 3, 4), wrapper.version);
            Assert.Equal(0x1234, wrapper.VID);
            Assert.Equal(0x5678, wrapper.PID);

            wrapper = GetBuildVersion(":020000040802F0", ":04FFF0000102030403");
            // With only four bytes in the record, the defaults are 1155 (0x0483) and 41584
            // (0xA270).
            Assert.Equal(1155, wrapper.VID);
            Assert.Equal(41584, wrapper.PID);

            // A version record that comes after the end-of-file record gives null.
            Assert.Null(GetBuildVersion(":020000040802F0", ":00000001FF", ":04FFF0000102030403"));
        }
    }
}
