using System;
using System.Runtime.InteropServices;

using DrawingImageFormat = System.Drawing.Imaging.ImageFormat;
using DrawingPixelFormat = System.Drawing.Imaging.PixelFormat;
using DrawingPoint = System.Drawing.Point;
using DrawingPointF = System.Drawing.PointF;
using DrawingRectangle = System.Drawing.Rectangle;

namespace Microsoft.Interop.GdiPlus
{
  /// <summary> This interface isn't meant to be exposed. </summary>
  internal class API
  {
    /// <summary> Get the width of a gdi+ image in pixels. </summary>
    [DllImport("gdiplus.dll")]
    internal static extern GpStatus GdipGetImageWidth(IntPtr image, ref int width);

    /// <summary> Get the height of a gdi+ image in pixels. </summary>
    [DllImport("gdiplus.dll")]
    internal static extern GpStatus GdipGetImageHeight(IntPtr image, ref int height);

    /// <summary> Get the pixel format of a gdi+ image. </summary>
    [DllImport("gdiplus.dll")]
    internal static extern GpStatus GdipGetImagePixelFormat(IntPtr image, ref DrawingPixelFormat format);

    /// <summary> Lock a region of a gdi+ bitmap for readonly access. </summary>
    [DllImport("gdiplus.dll")]
    internal static extern GpStatus GdipBitmapLockBits(IntPtr bitmap, ref DrawingRectangle rect, ImageLockMode flags, DrawingPixelFormat format,
      ref BitmapData lockedBitmapData);

    /// <summary> Unlock a gdi+ bitmap previously locked with Interop.GdipPlus.GdipBitmapLockBits. </summary>
    [DllImport("gdiplus.dll")]
    internal static extern GpStatus GdipBitmapUnlockBits(IntPtr bitmap, ref BitmapData lockedBitmapData);

    /// <summary> Get the horziontal resolution of a gdi+ image. </summary>
    [DllImport("gdiplus.dll")]
    internal static extern GpStatus GdipGetImageHorizontalResolution(IntPtr image, ref float resolution);

    /// <summary> Get the vertical resolution of a gdi+ image. </summary>
    [DllImport("gdiplus.dll")]
    internal static extern GpStatus GdipGetImageVerticalResolution(IntPtr image, ref float resolution);

    /// <summary> Create a Bitmap from an hicon. </summary>
    [DllImport("gdiplus.dll")]
    internal static extern GpStatus GdipCreateBitmapFromHICON(IntPtr aHIcon, out IntPtr aGDIBitmap);

    /// <summary>
    /// Copies a GDI+ bitmap into a new managed Bitmap of the same size, pixel format and
    /// resolution; returns null when the source bits cannot be locked.
    /// </summary>
    internal static System.Drawing.Bitmap ToManagedBitmap(Bitmap aUnmanagedBitmap)
    {
      System.Drawing.Bitmap managedBitmap = null;

      int width = 0;
      int height = 0;

      // The return status of these queries is ignored, so a failed call leaves width or height at
      // zero.
      API.GdipGetImageWidth(aUnmanagedBitmap.nativeImage, ref width);
      API.GdipGetImageHeight(aUnmanagedBitmap.nativeImage, ref height);

      DrawingRectangle managedRect = new DrawingRectangle(0, 0, width, height);
      DrawingPixelFormat format = DrawingPixelFormat.Undefined;
      API.GdipGetImagePixelFormat(aUnmanagedBitmap.nativeImage, ref format);

      BitmapData bitmapData = new BitmapData();
      // A status of zero means success; only then are pixels copied, otherwise the method returns
      // null.
      if (API.GdipBitmapLockBits(aUnmanagedBitmap.nativeImage, ref managedRect, ImageLockMode.Read, format, ref bitmapData) == 0)
      {
        // Stride already includes row padding, so this is the full locked buffer; for example a
        // 100 by 50 image at 24 bits per pixel has stride 300 and size 15000 bytes.
        int size = bitmapData.Stride * bitmapData.Height;
        byte[] data = new byte[size];
        Marshal.Copy(bitmapData.Scan0, data, 0, size);
        // The source is unlocked as soon as its bytes are in the managed array, so it is not held
        // locked while the new bitmap is built.
        API.GdipBitmapUnlockBits(aUnmanagedBitmap.nativeImage, ref bitmapData);

        managedBitmap = new System.Drawing.Bitmap(managedRect.Width, managedRect.Height, format);

        // An 8-bit indexed copy starts with the default palette, so a grey ramp is written where
        // entry 128 becomes the colour (128, 128, 128).
        if (format == DrawingPixelFormat.Format8bppIndexed)
        {
          System.Drawing.Imaging.ColorPalette palette = managedBitmap.Palette;

          for (int index = 0; index < palette.Entries.Length; ++index)
            palette.Entries[index] = System.Drawing.Color.FromArgb(index, index, index);

          // The Palette getter returns a copy, so the edited palette has to be assigned back to
          // take effect.
          managedBitmap.Palette = palette;
        }

        System.Drawing.Imaging.BitmapData pixelData = managedBitmap.LockBits(managedRect, System.Drawing.Imaging.ImageLockMode.WriteOnly, format);
        // The raw copy assumes the new bitmap has the same stride as the source, which holds when
        // width and pixel format match.
        Marshal.Copy(data, 0, pixelData.Scan0, size);
        managedBitmap.UnlockBits(pixelData);

        float x = 0.0f;
        float y = 0.0f;
        API.GdipGetImageHorizontalResolution(aUnmanagedBitmap.nativeImage, ref x);
        API.GdipGetImageVerticalResolution(aUnmanagedBitmap.nativeImage, ref y);
        // The resolution is copied last so the managed image keeps the scan DPI rather than the
        // default.
        managedBitmap.SetResolution(x, y);
      }

      return managedBitmap;
    }
  }
}
