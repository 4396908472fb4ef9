using System;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers.FullPage
{
    // Settings blocks: the wrapper passes them to the native library as they stand and reads
    // none of their fields.
    public struct CameraSettings { }
    public struct DocDetectSettings { }
    public struct DocPositionSettings { }
    public struct ImgSettings { }
    public struct ImageSettings { }
    public struct OCRUserSettings { }
    public struct OCRSettings { }
    public struct PhotoSettings { }
    public struct DirtDetectSet { }
    public struct SoundSettings { }
    public struct LedSettings { }
    public struct RFIDSettings { }
    public struct ImageDebug { }
    public struct LoggingSettings { }
    public struct UHFSettings { }
    public struct DocProcessingSettings { }
    public struct BrightnessSettings { }
    public struct RFProcessSettings { }
    public struct RFIDDataToSend { }
    public struct UHFDataToSend { }

    /// <summary>
    /// Position of a document or an area on the window, filled by the native library.
    /// </summary>
    public struct Box { }

    /// <summary>
    /// Data delivered by an image plugin.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PluginData { }

    /// <summary>
    /// Quality measurements of a codeline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct QaCodelineMeasurements { }

    // Chip data groups read with PtrToGenericStruct.
    [StructLayout(LayoutKind.Sequential)]
    public struct EIDASIssuingEntity { }
    [StructLayout(LayoutKind.Sequential)]
    public struct EIDASValidityPeriod { }
    [StructLayout(LayoutKind.Sequential)]
    public struct EIDASGeneralPlace { }
    [StructLayout(LayoutKind.Sequential)]
    public struct EIDASPlaceOfResidence { }
    [StructLayout(LayoutKind.Sequential)]
    public struct EDLDataGroup1Data { }
    [StructLayout(LayoutKind.Sequential)]
    public struct AuthInspectionData { }

    /// <summary>
    /// Fingerprint data group (DG3) with a copy of each finger image.
    /// </summary>
    public class DG3FingerprintData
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
        public DG3FingerImage[] puFingerImages;
    }

    /// <summary>
    /// One finger image of a DG3FingerprintData, with its pixels copied into puDataBuffer.
    /// </summary>
    public struct DG3FingerImage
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
        public byte[] puDataBuffer;
    }
}
