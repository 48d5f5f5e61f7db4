/*
 * Declares P/Invoke bindings to a native CH341 library for opening and closing a device by index,
 * reading and writing single I2C bytes, setting a stream mode and running combined I2C write/read
 * transfers. The two classes expose identical signatures and differ only in the DLL file they
 * load. No DLL is loaded until one of its methods is first called, and a missing file then throws
 * DllNotFoundException.
 */
using System;
using System.Runtime.InteropServices;

namespace LorroRo
{
    internal class CH341Adapter
    {
        [DllImport("CH341DLLA64.DLL", EntryPoint = "CH341OpenDevice")]
        public static extern IntPtr CH341OpenDevice(uint iIndex);
        [DllImport("CH341DLLA64.DLL", EntryPoint = "CH341CloseDevice")]
        public static extern void CH341CloseDevice(uint iIndex);
        /// <summary>
        /// oByte is passed by reference, so the byte read comes back in the caller's variable; the
        /// bool result uses default Win32 BOOL marshalling.
        /// </summary>
        [DllImport("CH341DLLA64.DLL", EntryPoint = "CH341ReadI2C")]
        public static extern bool CH341ReadI2C(uint iIndex, byte iDevice, byte iAddr, ref byte oByte);
        [DllImport("CH341DLLA64.DLL", EntryPoint = "CH341WriteI2C")]
        public static extern bool CH341WriteI2C(uint iIndex, byte iDevice, byte iAddr, byte iByte);
        [DllImport("CH341DLLA64.DLL", EntryPoint = "CH341SetStream")]
        public static extern bool CH341SetStream(uint iIndex, uint iMode);
        /// <summary>
        /// Lengths are passed separately and are not checked against the arrays here, so callers
        /// must size both buffers to match.
        /// </summary>
        [DllImport("CH341DLLA64.DLL", EntryPoint = "CH341StreamI2C")]
        public static extern bool CH341StreamI2C(uint iIndex, uint iWriteLength, byte[] iWriteBuffer, uint iReadLength, byte[] oReadBuffer);

    }

    /// <summary>
    /// Same entry points as CH341Adapter, bound to CH341DLL.DLL instead of CH341DLLA64.DLL.
    /// </summary>
    internal class CH341Adapter32
    {
        [DllImport("CH341DLL.DLL", EntryPoint = "CH341OpenDevice")]
        public static extern IntPtr CH341OpenDevice(uint iIndex);
        [DllImport("CH341DLL.DLL", EntryPoint = "CH341CloseDevice")]
        public static extern void CH341CloseDevice(uint iIndex);
        [DllImport("CH341DLL.DLL", EntryPoint = "CH341ReadI2C")]
        public static extern bool CH341ReadI2C(uint iIndex, byte iDevice, byte iAddr, ref byte oByte);
        [DllImport("CH341DLL.DLL", EntryPoint = "CH341WriteI2C")]
        public static extern bool CH341WriteI2C(uint iIndex, byte iDevice, byte iAddr, byte iByte);
        [DllImport("CH341DLL.DLL", EntryPoint = "CH341SetStream")]
        public static extern bool CH341SetStream(uint iIndex, uint iMode);
        [DllImport("CH341DLL.DLL", EntryPoint = "CH341StreamI2C")]
        public static extern bool CH341StreamI2C(uint iIndex, uint iWriteLength, byte[] iWriteBuffer, uint iReadLength, byte[] oReadBuffer);
    }
}
