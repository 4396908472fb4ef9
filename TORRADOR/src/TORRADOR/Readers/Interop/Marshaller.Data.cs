using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TORRADOR.Readers.Interop
{
	/// <summary>
	/// The conversions from native data buffers to managed values. Each takes the pointer and the
	/// byte length native code passed with it; the struct conversions read one whole struct and
	/// ignore the length.
	/// </summary>
	internal sealed partial class Marshaller
	{
		/// <summary>
		/// Reads at most aDataLen ANSI bytes and cuts the text at the first null.
		/// </summary>
		internal static String PtrToAsciiString(IntPtr aDataPtr, int aDataLen)
		{
			String tmpString = Marshal.PtrToStringAnsi(aDataPtr, aDataLen);
			RemoveTrailingNullTerminaters(ref tmpString);
			return tmpString;
		}

		/// <summary>
		/// Reads aDataLen bytes of UTF-16 text (two bytes per character) and cuts it at the first
		/// null.
		/// </summary>
		internal static String PtrToUnicodeString(IntPtr aDataPtr, int aDataLen)
		{
			return ByteArrayToUnicode(PtrToByteArray(aDataPtr, aDataLen));
		}

		/// <summary>
		/// The ANSI string in a StringBuilder, so the data callback can edit it and have it copied
		/// back into the native buffer.
		/// </summary>
		internal static StringBuilder PtrToAsciiStringBuilder(IntPtr aDataPtr, int aDataLen)
		{
			return new StringBuilder(PtrToAsciiString(aDataPtr, aDataLen));
		}

		/// <summary>
		/// Copies aDataLen bytes into a new managed array, which stays valid after the native
		/// buffer is released. A zero length gives an empty array without reading the pointer.
		/// </summary>
		internal static byte[] PtrToByteArray(IntPtr aDataPtr, int aDataLen)
		{
			byte[] data = new byte[aDataLen];
			if (aDataLen > 0)
			{
				Marshal.Copy(aDataPtr, data, 0, aDataLen);
			}
			return data;
		}

		/// <summary>
		/// Reads one 32-bit integer; the length is not checked.
		/// </summary>
		internal static int PtrToInt32(IntPtr aDataPtr, int aDataLen)
		{
			return Marshal.ReadInt32(aDataPtr);
		}

		/// <summary>
		/// Reads one byte; the length is not checked.
		/// </summary>
		internal static byte PtrToByte(IntPtr aDataPtr, int aDataLen)
		{
			return Marshal.ReadByte(aDataPtr);
		}

		/// <summary>
		/// Reads one 32-bit float; the length is not checked.
		/// </summary>
		internal static float PtrToFloat(IntPtr aDataPtr, int aDataLen)
		{
			float[] value = new float[1];
			Marshal.Copy(aDataPtr, value, 0, 1);
			return value[0];
		}

		/// <summary>
		/// Copies a native gdi+ image into a managed Bitmap. A null pointer, such as an unused
		/// authentication snippet, gives null.
		/// </summary>
		internal static System.Drawing.Bitmap PtrToBitmap(IntPtr aDataPtr, int aDataLen)
		{
			if (aDataPtr == IntPtr.Zero)
			{
				return null;
			}

			return TORRADOR.Readers.Modules.Imaging.PtrToBitmap(aDataPtr);
		}

		/// <summary>
		/// Reads a struct of aType. The buffer must hold at least one whole struct.
		/// </summary>
		internal static object PtrToGenericStruct(IntPtr aDataPtr, Type aType)
		{
			return Marshal.PtrToStructure(aDataPtr, aType);
		}

		internal static TORRADOR.Readers.CodelineData PtrToCodelineData(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.CodelineData)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.CodelineData));
		}

		internal static TORRADOR.Readers.FullPage.PluginData PtrToPluginData(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.FullPage.PluginData)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.FullPage.PluginData));
		}

		internal static TORRADOR.Readers.FullPage.QaCodelineMeasurements PtrToQaCodelineMeasurements(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.FullPage.QaCodelineMeasurements)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.FullPage.QaCodelineMeasurements));
		}

		/// <summary>
		/// No managed type describes a UHF tag ID, so its bytes are returned as they are.
		/// </summary>
		internal static byte[] PtrToUHFTagIDData(IntPtr aDataPtr, int aDataLen)
		{
			return PtrToByteArray(aDataPtr, aDataLen);
		}

		/// <summary>
		/// No managed type describes UHF tag memory, so its bytes are returned as they are.
		/// </summary>
		internal static byte[] PtrToUHFTagMemoryData(IntPtr aDataPtr, int aDataLen)
		{
			return PtrToByteArray(aDataPtr, aDataLen);
		}

		/// <summary>
		/// No managed type describes photo data, so its bytes are returned as they are.
		/// </summary>
		internal static byte[] PtrToPhotoData(IntPtr aDataPtr, int aDataLen)
		{
			return PtrToByteArray(aDataPtr, aDataLen);
		}

		internal static TORRADOR.Readers.Modules.Swipe.MsrData PtrToMsrData(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.Modules.Swipe.MsrData)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.Modules.Swipe.MsrData));
		}

		internal static TORRADOR.Readers.Modules.Swipe.SwipeBarcodePDF417Data PtrToSwipeBarcodePDF417Data(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.Modules.Swipe.SwipeBarcodePDF417Data)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.Modules.Swipe.SwipeBarcodePDF417Data));
		}

		internal static TORRADOR.Readers.Modules.Swipe.SwipeBarcodeCode128Data PtrToSwipeBarcodeCode128Data(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.Modules.Swipe.SwipeBarcodeCode128Data)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.Modules.Swipe.SwipeBarcodeCode128Data));
		}

		internal static TORRADOR.Readers.Modules.Swipe.SwipeBarcodeCode39Data PtrToSwipeBarcodeCode39Data(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.Modules.Swipe.SwipeBarcodeCode39Data)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.Modules.Swipe.SwipeBarcodeCode39Data));
		}

		internal static TORRADOR.Readers.Modules.Swipe.AtbData PtrToAtbData(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.Modules.Swipe.AtbData)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.Modules.Swipe.AtbData));
		}

		internal static TORRADOR.Readers.Modules.Swipe.RTEQAData PtrToRTEQAData(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.Modules.Swipe.RTEQAData)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.Modules.Swipe.RTEQAData));
		}

		internal static TORRADOR.Readers.Modules.Swipe.RTESwipeData PtrToRTESwipeData(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.Modules.Swipe.RTESwipeData)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.Modules.Swipe.RTESwipeData));
		}

		internal static TORRADOR.Readers.Modules.Swipe.MuseSwipeData PtrToMuseSwipeData(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.Modules.Swipe.MuseSwipeData)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.Modules.Swipe.MuseSwipeData));
		}

		internal static TORRADOR.Readers.Modules.Swipe.CuteSwipeData PtrToCuteSwipeData(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.Modules.Swipe.CuteSwipeData)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.Modules.Swipe.CuteSwipeData));
		}

		internal static TORRADOR.Readers.Modules.Swipe.MagtekMsrSwipeData PtrToMagtekMsrSwipeData(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.Modules.Swipe.MagtekMsrSwipeData)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.Modules.Swipe.MagtekMsrSwipeData));
		}

		internal static TORRADOR.Readers.Modules.Swipe.TecsSwipeData PtrToTecsSwipeData(IntPtr aDataPtr, int aDataLen)
		{
			return (TORRADOR.Readers.Modules.Swipe.TecsSwipeData)Marshal.PtrToStructure(aDataPtr, typeof(TORRADOR.Readers.Modules.Swipe.TecsSwipeData));
		}
	}
}
