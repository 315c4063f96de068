using System;
using System.IO;
using HidSharp;

namespace SysanorData_WiFi_DFU
{
    public class HidDFUDevice
    {
        /// <summary>
        /// Held for the lifetime of this wrapper; Download opens a stream on it and disposes that
        /// stream, never the device.
        /// </summary>
        HidDevice _device;

        public HidDFUDevice(HidDevice hidDevice)
        {
            _device = hidDevice;
        }

        /// <summary>
        /// Sends the image length (4 bytes, little-endian), then the image, in output reports of
        /// report ID 0; the logger answers each report, and a non-zero first data byte refuses it.
        /// </summary>
        public void Download(byte[] image, Action<int> progress)
        {
            using (HidStream stream = _device.Open())
            {
                byte[] report = new byte[_device.GetMaxOutputReportLength()];

                void SendReport()
                {
                    stream.Write(report);

                    if (stream.Read()[1] != 0)
                    {
                        throw new IOException("The logger refused the firmware");
                    }
                }

                BitConverter.GetBytes(image.Length).CopyTo(report, 1);
                SendReport();

                for (int sent = 0; sent < image.Length; )
                {
                    int count = Math.Min(report.Length - 1, image.Length - sent);

                    // the last report is zero-padded
                    Array.Clear(report, 1, report.Length - 1);
                    Array.Copy(image, sent, report, 1, count);
                    SendReport();

                    sent += count;
                    progress((int)(100L * sent / image.Length));
                }
            }
        }
    }
}
