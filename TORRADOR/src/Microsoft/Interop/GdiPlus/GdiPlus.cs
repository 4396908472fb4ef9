using System;
using System.Runtime.InteropServices;

namespace Microsoft.Interop.GdiPlus
{
  /// <summary> Status returned by the gdi+ flat API; only success is named, as callers test for 0. </summary>
  internal enum GpStatus
  {
    Ok = 0
  }

  /// <summary> Lock mode flags of GdipBitmapLockBits; the values are gdi+'s own flag bits. </summary>
  internal enum ImageLockMode
  {
    Read = 1
  }

  /// <summary>
  /// Filled by GdipBitmapLockBits and handed back to GdipBitmapUnlockBits. The six gdi+ fields come
  /// first; libgdiplus keeps private fields after them (84 bytes in all on x64), so puPrivate
  /// reserves room for those and native code never writes past the managed struct.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal unsafe struct BitmapData
  {
    public int Width;
    public int Height;
    public int Stride;
    public int PixelFormat;
    public IntPtr Scan0;
    public IntPtr Reserved;
    /// <summary> Room for libgdiplus's private fields (256 bytes). </summary>
    public fixed long puPrivate[32];
  }

  /// <summary>
  /// Managed copy of the fields of a gdi+ Bitmap object: its vtable pointer, the native GpImage
  /// and the two status values.
  /// </summary>
  internal class Bitmap
  {
    public IntPtr vTable;
    public IntPtr nativeImage;
    public GpStatus loadStatus;
    public GpStatus lastResult;
  }
}
