using HidSharp;

namespace SysanorData_WiFi_DFU
{
    public class HidDFUDevice
    {
        /// <summary>
        /// Held only for the lifetime of this wrapper; nothing here opens or disposes it.
        /// </summary>
        HidDevice _device;

        public HidDFUDevice(HidDevice hidDevice)
        {
            _device = hidDevice;
        }
    }
}
