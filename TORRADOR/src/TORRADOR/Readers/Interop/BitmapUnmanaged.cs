using System;
using System.Runtime.InteropServices;
using Microsoft.Interop.GdiPlus;

namespace TORRADOR.Readers.Interop
{
    /// <summary>
    /// Layout of a native gdi+ Bitmap object as read with PtrToStructure. vTable is a void* so
    /// the layout holds on both 32- and 64-bit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct BitmapUnmanaged
    {
        public void* vTable;
        public IntPtr nativeImage;
        public GpStatus loadStatus;
        public GpStatus lastResult;
    }
}
