// Stand-in loggers: no USB HID device can be made on these machines, so this puts stand-in
// Stainless Steel Loggers on HidSharp's DeviceList.Local and runs the DFU tool in this process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HidSharp;
using SysanorData_WiFi_DFU;

namespace LoggerStandIn
{
    public static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            Install(args.Length > 0 ? int.Parse(args[0]) : 1);
            return AppDomain.CurrentDomain.ExecuteAssembly(typeof(DoDFUForm).Assembly.Location);
        }

        /// <summary>
        /// Replaces DeviceList.Local, whose setter is private, with a list of count stand-in loggers.
        /// </summary>
        public static void Install(int count)
        {
            typeof(DeviceList).GetProperty("Local").SetValue(null, new StandInDeviceList { Devices = Enumerable.Range(1, count).Select(n => new StandInLogger { Number = n }).ToArray() });
        }
    }

    class StandInDeviceList : DeviceList
    {
        public Device[] Devices;

        public override IEnumerable<Device> GetAllDevices() => Devices;
        public override bool AreDriversBeingInstalled => false;
    }

    class StandInLogger : HidDevice
    {
        public int Number;

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig) => new StandInStream(this);
        public override string GetFileSystemName() => DevicePath;
        public override string DevicePath => "stand-in logger " + Number;
        public override int GetMaxInputReportLength() => 65;
        public override int GetMaxOutputReportLength() => 65;
        public override int GetMaxFeatureReportLength() => 0;
        public override int VendorID => 0x0483;
        public override int ProductID => 0xA270;
        public override int ReleaseNumberBcd => 0;
    }

    /// <summary>
    /// Takes the image length from the first report and the image from the rest, accepts every
    /// report, and writes the whole image to logger-N.dfu in the working directory.
    /// </summary>
    class StandInStream : HidStream
    {
        byte[] _image;
        int _received;

        public StandInStream(StandInLogger logger) : base(logger)
        {
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_image == null)
            {
                _image = new byte[BitConverter.ToInt32(buffer, offset + 1)];
                return;
            }

            int length = Math.Min(count - 1, _image.Length - _received);
            Array.Copy(buffer, offset + 1, _image, _received, length);
            _received += length;

            if (_received == _image.Length)
            {
                File.WriteAllBytes("logger-" + ((StandInLogger)Device).Number + ".dfu", _image);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // byte 1 is 0: the report was accepted
            Array.Clear(buffer, offset, count);
            return count;
        }

        public override void GetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override void SetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }
    }
}
