/*
 * Drives DoDFUForm without showing it. The tests build a signed update with
 * HexToDFUHelperTests.RunHexToDFUHelper, put one device on DeviceList.Local through
 * LoggerStandIn.Program.Install, and call LoadUpdate and then DoUpdate directly on the test
 * thread.
 */
using System.IO;
using SysanorData_WiFi_DFU;
using Xunit;

namespace Tests
{
    public class DoDFUFormTests
    {
        [Fact]
        public void DownloadsTheSignedUpdateToTheLogger()
        {
            string directory = HexToDFUHelperTests.RunHexToDFUHelper();
            LoggerStandIn.Program.Install(1);
            // Deletes output from an earlier run so that an old file cannot pass the assertion.
            File.Delete("logger-1.dfu");

            using (DoDFUForm form = new DoDFUForm())
            {
                form.LoadUpdate(Path.Combine(directory, HexToDFUHelperTests.Name + ".xml"));
                // Called directly, so it runs on this thread and has finished writing when it
                // returns.
                form.DoUpdate();
            }

            // The device must receive exactly the .dfu bytes that HexToDFUHelper wrote.
            Assert.Equal(File.ReadAllBytes(Path.Combine(directory, HexToDFUHelperTests.Name + ".dfu")), File.ReadAllBytes("logger-1.dfu"));
        }

        [Fact]
        public void RefusesAChangedUpdateFile()
        {
            string xml = Path.Combine(HexToDFUHelperTests.RunHexToDFUHelper(), HexToDFUHelperTests.Name + ".xml");
            // Changes the signed revision text after signing, so CheckSignature must fail.
            File.WriteAllText(xml, File.ReadAllText(xml).Replace(">1.2.3.4<", ">1.2.3.5<"));
            LoggerStandIn.Program.Install(1);
            File.Delete("logger-1.dfu");

            using (DoDFUForm form = new DoDFUForm())
            {
                form.LoadUpdate(xml);
                Assert.Equal("The update file is not signed or has been changed", form.Controls["labelStatus"].Text);
                Assert.False(form.Controls["buttonUpdate"].Enabled);
                form.DoUpdate();
            }

            // Passes because the refused load left _loggers empty, so DoUpdate sent nothing.
            Assert.False(File.Exists("logger-1.dfu"));
        }
    }
}
