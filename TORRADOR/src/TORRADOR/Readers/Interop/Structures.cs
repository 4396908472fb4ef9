using System;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers.Interop
{
	/// <summary>
	/// Native header of the fingerprint data group; one pointer per finger image follows it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct DG3FingerprintData
	{
		public Int32 puFIRCBEFFProductID;
		public Int32 puFIRFormatID;
		public Int32 puFIRImageResHoriz;
		public Int32 puFIRImageResVert;
		public Int32 puFIRImgAcquisitionLevel;
		public Int32 puFIRImgCompresion;
		public Int32 puFIRNumFingers;
		public Int32 puFIRRecordLength;
		public Int32 puFIRScaleUnits;
		public Int32 puFIRScannerID;
		public Int32 puFIRScanResHoriz;
		public Int32 puFIRScanResVert;
		public Int32 puFIRVersion;
		public Int32 puPixelDepth;
	}

	/// <summary>
	/// Native finger image; puDataBuffer points to puDataBufferSize bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct DG3FingerImage
	{
		public Int32 puDataAndHeaderLength;
		public Int32 puFingerPosition;
		public Int32 puHorizNumPixels;
		public Int32 puImageQuality;
		public Int32 puImpressionType;
		public Int32 puNumberOfViews;
		public Int32 puVertNumPixels;
		public Int32 puViewNumber;
		public Int32 puDataBufferSize;
		public IntPtr puDataBuffer;
	}

	/// <summary>
	/// Native AAMVA data; DataItems points to DataItemCount contiguous AAMVADataItem.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct AAMVAData
	{
		public TORRADOR.Readers.AAMVAParsedData Parsed;
		public TORRADOR.Readers.AAMVAHeader Header;
		public int DataItemCount;
		public IntPtr DataItems;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct AAMVADataItem
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_DATA_ID_LENGTH)]
		public string ID;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH)]
		public string Name;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH)]
		public string Value;
	}
}
