/*
 * Converts between the native reader library's memory and managed objects, in both directions.
 * Inbound, PtrToManagedObject picks a reader by DataFormat, and the struct readers copy native
 * structs plus the arrays they point to into new managed objects. Outbound, StringToAnsi builds
 * NUL-terminated byte arrays, CreatePinnedAnsiString pins them, and ConvertReaderSettingsStruct
 * places their addresses in the native settings struct. The caller owns the returned GCHandles,
 * must keep them alive while native code reads the settings, and must then release them through
 * FreeGCHandles.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing;
namespace TORRADOR.Readers.Interop
{
	/// <summary>
	/// Provides marshalling functions between managed and unmanaged objects. This class
	/// provides a central point for all data marshalling and usefully it allows marshalling 
	/// from within the Managed code (I.E. PtrToStructure) for easier debugging
	/// </summary>
	internal sealed partial class Marshaller
	{
		/// <summary>
		/// Compares an enum's member count reported by the native library with the managed one; for
		/// example 17 against 16 logs a mismatch naming aEnumName and returns false, while equal
		/// counts return true without logging.
		/// </summary>
		internal static bool CheckEnumCount(int aDLLCount, int aAssemblyCount, string aEnumName)
		{
			bool countCheckSuccess = true;
			if (aDLLCount != aAssemblyCount)
			{
				TORRADOR.Readers.FullPage.Reader.LogMessage(1, -1, @"Initialise", aEnumName + @" count mismatch. HighLevel DLL Count: " + aDLLCount.ToString() + @" Assembly DLL Count: " + aAssemblyCount.ToString());
				countCheckSuccess = false;
			}
			return countCheckSuccess;
		}
		/// <summary>
		/// Pinning keeps the GC from moving the byte array, so AddrOfPinnedObject stays valid until
		/// the handle is freed; the caller owns the handle. A null aValue throws inside
		/// StringToAnsi.
		/// </summary>
		internal static GCHandle CreatePinnedAnsiString(String aValue)
		{
			byte[] strBytes = StringToAnsi(aValue);
			GCHandle pinnedArray = GCHandle.Alloc(strBytes, GCHandleType.Pinned);

			return pinnedArray;
		}

		/// <summary>
		/// For null input a default GCHandle is returned with IsAllocated false, so FreeGCHandles
		/// skips it, and native code receives IntPtr.Zero.
		/// </summary>
		internal static void CreatePinnedAnsiString(String aStrValue, out GCHandle aGCHandle, out IntPtr aPinnedAddress)
		{
			if (aStrValue != null)
			{
				aGCHandle = CreatePinnedAnsiString(aStrValue);
				aPinnedAddress = aGCHandle.AddrOfPinnedObject();
			}
			else
			{
				aGCHandle = new GCHandle();
				aPinnedAddress = IntPtr.Zero;
			}
		}

		/// <summary>
		/// The cast keeps only the low byte of each UTF-16 char, so characters above 255 lose their
		/// high byte. For example "AB" becomes {65, 66, 0}, one byte longer than the string for the
		/// terminator.
		/// </summary>
		internal static byte[] StringToAnsi(String aOriginal)
		{
			byte[] newStr = new byte[aOriginal.Length + 1];
			for (int i = 0; i < aOriginal.Length; ++i)
			{
				newStr[i] = (byte)aOriginal[i];
			}
			newStr[aOriginal.Length] = 0;

			return newStr;
		}

		internal static String ByteArrayToUnicode(byte[] aData)
		{
			// Decodes the bytes as UTF-16 little-endian, then cuts the text at the first NUL,
			// because fixed native buffers carry padding after the terminator.
			String tmpString = System.Text.Encoding.Unicode.GetString(aData, 0, aData.Length);
			RemoveTrailingNullTerminaters(ref tmpString);
			return tmpString;
		}

		/// <summary>
		/// Truncates at the first NUL: "AB\0\0" becomes "AB", "\0AB" becomes "", and a string with
		/// no NUL is left unchanged.
		/// </summary>
		internal static void RemoveTrailingNullTerminaters(ref String aString)
		{
			int nullTerminatorIndex = aString.IndexOf('\0');

			if (nullTerminatorIndex == 0) // Empty String.
			{
				aString = "";
			}
			else if (nullTerminatorIndex > 0)
			{
				aString = aString.Substring(0, nullTerminatorIndex);
			}
		}
		internal static void FreeGCHandles(params GCHandle[] aHandles)
		{
			// A null or empty argument list is a no-op, and unallocated handles, such as those
			// made for null strings, are skipped.
			if ((aHandles == null) || (aHandles.Length == 0))
			{
				return;
			}
			foreach (GCHandle handle in aHandles)
			{
				if (handle.IsAllocated)
				{
					handle.Free();
				}
			}
		}

		/// <summary>
		/// Creates a DG3FingerprintData Object with a populated Header and a copy of each Finger Image.
		/// </summary>
		internal static TORRADOR.Readers.FullPage.DG3FingerprintData PtrToFingerprintData(IntPtr aDataPtr, int aDataLen)
		{
			// The native layout is a header struct followed immediately by puFIRNumFingers
			// pointers, each pointing to one DG3FingerImage.
			TORRADOR.Readers.FullPage.DG3FingerprintData fingerPrintData = new TORRADOR.Readers.FullPage.DG3FingerprintData();

			Interop.DG3FingerprintData tempData = (Interop.DG3FingerprintData)Marshal.PtrToStructure(aDataPtr, typeof(DG3FingerprintData));

			fingerPrintData.puFIRCBEFFProductID = tempData.puFIRCBEFFProductID;
			fingerPrintData.puFIRFormatID = tempData.puFIRFormatID;
			fingerPrintData.puFIRImageResHoriz = tempData.puFIRImageResHoriz;
			fingerPrintData.puFIRImageResVert = tempData.puFIRImageResVert;
			fingerPrintData.puFIRImgAcquisitionLevel = tempData.puFIRImgAcquisitionLevel;
			fingerPrintData.puFIRImgCompresion = tempData.puFIRImgCompresion;
			fingerPrintData.puFIRNumFingers = tempData.puFIRNumFingers;
			fingerPrintData.puFIRRecordLength = tempData.puFIRRecordLength;
			fingerPrintData.puFIRScaleUnits = tempData.puFIRScaleUnits;
			fingerPrintData.puFIRScannerID = tempData.puFIRScannerID;
			fingerPrintData.puFIRScanResHoriz = tempData.puFIRScanResHoriz;
			fingerPrintData.puFIRScanResVert = tempData.puFIRScanResVert;
			fingerPrintData.puFIRVersion = tempData.puFIRVersion;
			fingerPrintData.puPixelDepth = tempData.puPixelDepth;



			// The pointer table starts right after the marshalled header, so with header size S
			// and 8-byte pointers, finger 2's pointer is read at offset S + 16.
			int dataOffset = Marshal.SizeOf(tempData);
			fingerPrintData.puFingerImages = new TORRADOR.Readers.FullPage.DG3FingerImage[tempData.puFIRNumFingers];
			for (int imageCount = 0; imageCount < tempData.puFIRNumFingers; ++imageCount)
			{
				int fingerImgOffset = dataOffset + imageCount * IntPtr.Size;
				DG3FingerImage tempImage = (DG3FingerImage)Marshal.PtrToStructure(Marshal.ReadIntPtr(aDataPtr, fingerImgOffset), typeof(DG3FingerImage));

				fingerPrintData.puFingerImages[imageCount].puDataAndHeaderLength = tempImage.puDataAndHeaderLength;
				fingerPrintData.puFingerImages[imageCount].puFingerPosition = tempImage.puFingerPosition;
				fingerPrintData.puFingerImages[imageCount].puHorizNumPixels = tempImage.puHorizNumPixels;
				fingerPrintData.puFingerImages[imageCount].puImageQuality = tempImage.puImageQuality;
				fingerPrintData.puFingerImages[imageCount].puImpressionType = tempImage.puImpressionType;
				fingerPrintData.puFingerImages[imageCount].puNumberOfViews = tempImage.puNumberOfViews;
				fingerPrintData.puFingerImages[imageCount].puVertNumPixels = tempImage.puVertNumPixels;
				fingerPrintData.puFingerImages[imageCount].puViewNumber = tempImage.puViewNumber;

				fingerPrintData.puFingerImages[imageCount].puDataBufferSize = tempImage.puDataBufferSize;
				// The image bytes are copied into a new managed array, so the result no longer
				// refers to the native buffer.
				fingerPrintData.puFingerImages[imageCount].puDataBuffer = new byte[tempImage.puDataBufferSize];

				Marshal.Copy(tempImage.puDataBuffer, fingerPrintData.puFingerImages[imageCount].puDataBuffer, 0, tempImage.puDataBufferSize);
			}
			return fingerPrintData;
		}

		internal static TORRADOR.Readers.Modules.RF.ValidationCode PtrToValidationCode(IntPtr aDataPtr, int aDataLength)
		{
			// Reads a 32-bit value and casts it to the enum without checking that it names a
			// defined member.
			return (TORRADOR.Readers.Modules.RF.ValidationCode)PtrToInt32(aDataPtr, aDataLength);
		}

		internal static TORRADOR.Readers.Modules.RF.TriState PtrToTriState(IntPtr aDataPtr, int aDataLength)
		{
			return (TORRADOR.Readers.Modules.RF.TriState)PtrToInt32(aDataPtr, aDataLength);
		}

		/// <summary>
		/// The eight pinned directory strings back the pointers in the returned struct. The caller
		/// must keep aPinnedHandles alive for as long as native code uses the settings, then free
		/// them with FreeGCHandles.
		/// </summary>
		internal static Interop.ReaderSettings ConvertReaderSettingsStruct(TORRADOR.Readers.FullPage.ReaderSettings aManagedSettings, out GCHandle[] aPinnedHandles)
		{
			// One handle per directory string below; the count must match the number of
			// CreatePinnedAnsiString calls, or an index runs past the array.
			int handlesCount = 8;
			aPinnedHandles = new GCHandle[handlesCount];

			Interop.ReaderSettings readerSettings = new Interop.ReaderSettings();
			// A null directory string leaves its handle unallocated and passes a null pointer.
			Marshaller.CreatePinnedAnsiString(aManagedSettings.puBinDir, out aPinnedHandles[0], out readerSettings.puBinDir);
			Marshaller.CreatePinnedAnsiString(aManagedSettings.puCfgDir, out aPinnedHandles[1], out readerSettings.puCfgDir);
			Marshaller.CreatePinnedAnsiString(aManagedSettings.puDataDir, out aPinnedHandles[2], out readerSettings.puDataDir);
			Marshaller.CreatePinnedAnsiString(aManagedSettings.puExeDir, out aPinnedHandles[3], out readerSettings.puExeDir);
			Marshaller.CreatePinnedAnsiString(aManagedSettings.puPluginDir, out aPinnedHandles[4], out readerSettings.puPluginDir);
			Marshaller.CreatePinnedAnsiString(aManagedSettings.puReaderDir, out aPinnedHandles[5], out readerSettings.puReaderDir);
			Marshaller.CreatePinnedAnsiString(aManagedSettings.puLogDir, out aPinnedHandles[6], out readerSettings.puLogDir);
			Marshaller.CreatePinnedAnsiString(aManagedSettings.puLayoutDatabaseDir, out aPinnedHandles[7], out readerSettings.puLayoutDatabaseDir);

			readerSettings.puCameraSettings = aManagedSettings.puCameraSettings;
			readerSettings.puDataToSend = aManagedSettings.puDataToSend;
			readerSettings.puDocDetectSettings = aManagedSettings.puDocDetectSettings;
			readerSettings.puDirtDetectSettings = aManagedSettings.puDirtDetectSettings;
			readerSettings.puDocumentPositionSettings = aManagedSettings.puDocumentPositionSettings;
			readerSettings.puDocumentPositionSettingsSide2 = aManagedSettings.puDocumentPositionSettingsSide2;
			readerSettings.puDocProcessingSettings = aManagedSettings.puDocProcessingSettings;
			readerSettings.puImageSettings = aManagedSettings.puImageSettings;
			readerSettings.puImgDebug = aManagedSettings.puImgDebug;
			readerSettings.puLedSettings = aManagedSettings.puLedSettings;
			readerSettings.puOcrSettings = aManagedSettings.puOcrSettings;
			readerSettings.puOcrUserSettings = aManagedSettings.puOcrUserSettings;
			readerSettings.puPhotoSettings = aManagedSettings.puPhotoSettings;
			readerSettings.puRFIDSettings = aManagedSettings.puRFIDSettings;
			readerSettings.puSoundSettings = aManagedSettings.puSoundSettings;
			readerSettings.puLoggingSettings = aManagedSettings.puLoggingSettings;
			readerSettings.puSwipeSettings = aManagedSettings.puSwipeSettings;
			readerSettings.puUHFSettings = aManagedSettings.puUHFSettings;

			return readerSettings;
		}

		internal static TORRADOR.Readers.FullPage.ReaderSettings ConvertReaderSettingsStruct(Interop.ReaderSettings aUnmanagedSettings)
		{
			// The reverse direction only wraps the native struct in the managed constructor, which
			// does the field conversion.
			return new TORRADOR.Readers.FullPage.ReaderSettings(aUnmanagedSettings);
		}

		internal static TORRADOR.Readers.AAMVAData PtrToAAMVAData(IntPtr aDataPtr, int aDataLen)
		{
			TORRADOR.Readers.AAMVAData tempData = new TORRADOR.Readers.AAMVAData();

			// The header holds DataItemCount and a pointer to a contiguous native array of
			// AAMVADataItem structs.
			var unmanagedStruct = (Interop.AAMVAData)Marshal.PtrToStructure(aDataPtr, typeof(Interop.AAMVAData));
			tempData.Parsed = unmanagedStruct.Parsed;
			tempData.Header = unmanagedStruct.Header;
			tempData.DataItemCount = unmanagedStruct.DataItemCount;
			tempData.DataItems = new TORRADOR.Readers.AAMVADataItem[unmanagedStruct.DataItemCount];

			// The stride is the marshalled size, not the managed size, so item 3 is read at
			// DataItems + 3 * itemSize.
			int itemSize = Marshal.SizeOf(typeof(Interop.AAMVADataItem));

			for (int i = 0; i < unmanagedStruct.DataItemCount; ++i)
			{
				var unmanagedDataItem = (Interop.AAMVADataItem)Marshal.PtrToStructure(IntPtr.Add(unmanagedStruct.DataItems, itemSize * i), typeof(Interop.AAMVADataItem));
				tempData.DataItems[i].ID = unmanagedDataItem.ID;
				tempData.DataItems[i].Name = unmanagedDataItem.Name;
				tempData.DataItems[i].Value = unmanagedDataItem.Value;
			}

			return tempData;
		}

		internal static void CopyStringToPtrAsAscii(String aString, IntPtr aPtr, int aPtrLen)
		{
			// ASCIIEncoding replaces characters outside 0 to 127 with '?'.
			ASCIIEncoding encoder = new ASCIIEncoding();
			Byte[] charvals = encoder.GetBytes(aString);
			int copyLen = charvals.Length;
			// An aPtrLen of 0 means no limit. Otherwise the copy is cut to the buffer, so "HELLO"
			// with aPtrLen 3 writes "HEL". No NUL terminator is written in either case.
			if ((aPtrLen != 0) && (aPtrLen < charvals.Length))
			{
				copyLen = aPtrLen;
			}

			Marshal.Copy(charvals, 0, aPtr, copyLen);
		}

		/// <summary>
		/// aDataLen is passed to every reader so each can bound its read by the native buffer's
		/// reported length.
		/// </summary>
		internal static object PtrToManagedObject(TORRADOR.Readers.FullPage.DataFormat aDataType, int aDataLen, IntPtr aDataPtr)
		{
			object result = null;
			switch (aDataType)
			{
				case TORRADOR.Readers.FullPage.DataFormat.DF_STRING_ASCII:
					result = PtrToAsciiString(aDataPtr, aDataLen);
					break;
				case TORRADOR.Readers.FullPage.DataFormat.DF_STRING_UNICODE:
					result = PtrToUnicodeString(aDataPtr, aDataLen);
					break;
				case TORRADOR.Readers.FullPage.DataFormat.DF_IMAGE:
					result = PtrToBitmap(aDataPtr, aDataLen);
					break;
				case TORRADOR.Readers.FullPage.DataFormat.DF_INT:
					result = PtrToInt32(aDataPtr, aDataLen);
					break;
				case TORRADOR.Readers.FullPage.DataFormat.DF_BYTE:
					result = PtrToByte(aDataPtr, aDataLen);
					break;
				case TORRADOR.Readers.FullPage.DataFormat.DF_BYTE_ARRAY:
					result = PtrToByteArray(aDataPtr, aDataLen);
					break;
				case TORRADOR.Readers.FullPage.DataFormat.DF_BOOLEAN:
					// Reads one byte; any nonzero value becomes true and zero becomes false.
					result = Convert.ToBoolean(PtrToByte(aDataPtr, aDataLen));
					break;
				case TORRADOR.Readers.FullPage.DataFormat.DF_FLOAT:
					result = PtrToFloat(aDataPtr, aDataLen);
					break;
				// Types that do no have a direct .Net Equivalent. Marshal as ByteArray.
				default:
					// Any other format comes back as raw bytes, so callers must interpret those
					// bytes themselves.
					result = PtrToByteArray(aDataPtr, aDataLen);
					break;
			}
			return result;
		}
	}
}
