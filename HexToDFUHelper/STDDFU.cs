using System;
using System.Runtime.InteropServices;

namespace HexToDFUHelper
{
    /// <summary>
    /// The functions of ST's STDFUFiles.dll from the STM32 DFU pack; each returns 0x12340000 when
    /// there is no error.
    /// </summary>
    static class STDDFU
    {
        [DllImport("STDFUFiles.dll")]
        public static extern uint STDFUFILES_ImageFromFile(string pPathFile, ref IntPtr phImage, byte nAlternate);

        [DllImport("STDFUFiles.dll")]
        public static extern uint STDFUFILES_SetImageName(IntPtr hImage, string pName);

        [DllImport("STDFUFiles.dll")]
        public static extern uint STDFUFILES_CreateNewDFUFile(string pPathFile, ref IntPtr phFile, uint Vid, uint Pid, uint Bcd);

        [DllImport("STDFUFiles.dll")]
        public static extern uint STDFUFILES_AppendImageToDFUFile(IntPtr hFile, IntPtr hImage);

        [DllImport("STDFUFiles.dll")]
        public static extern uint STDFUFILES_CloseDFUFile(IntPtr hFile);

        [DllImport("STDFUFiles.dll")]
        public static extern uint STDFUFILES_DestroyImage(ref IntPtr phImage);
    }
}
