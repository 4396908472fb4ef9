/*
 * Wraps the native swipe module behind static methods that forward to LowLevelAPI, with structs
 * and enums that mirror the native byte layout and protocol values. Initialise keeps the caller's
 * data and event callbacks in static fields and hands the native side fixed internal delegates
 * instead. When the native side reports data, MarshalledDataCallback turns the raw pointer into a
 * managed object, chosen by the sequence number read as a SwipeItem, and then passes it on.
 * Shutdown clears the stored callbacks before shutting down natively, so anything arriving later
 * is dropped. Because this state is static, only one callback registration exists per process, and
 * a second Initialise replaces the first.
 */
using System;
using System.Runtime.InteropServices;

using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.FullPage.LowLevel;
using TORRADOR.Readers.Interop;

namespace TORRADOR.Readers.Modules
{
    public class Swipe
    {
        #region Structs
        /// <summary>
        /// Pack = 1 removes all padding, so every struct here must match the native definition byte
        /// for byte. An int-backed enum field takes 4 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CuteSwipeData
        {
            public CuteProtocolDevice DeviceType;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MagtekMsrSwipeData
        {
            public MagtekMsrProtocolCardType CardEncodeType;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MuseSwipeData
        {
            public MuseProtocolDevice DeviceType;
            public byte CrcHigh;
            public byte CrcLow;
        }

        /// <summary>
        /// Three inline 1024-byte ANSI buffers, 3072 bytes in all. On the way in, each string is
        /// read up to its first null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct MsrData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_DATA_FIELD_LENGTH)]
            public string Track1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_DATA_FIELD_LENGTH)]
            public string Track2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_DATA_FIELD_LENGTH)]
            public string Track3;
        }

        /// <summary>
        /// Four AtbTrackData values of three 1024-byte blocks each, so 12 blocks or 12288 bytes are
        /// read from native memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AtbData
        {
            public AtbTrackData Track1;
            public AtbTrackData Track2;
            public AtbTrackData Track3;
            public AtbTrackData Track4;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AtbTrackData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_DATA_FIELD_LENGTH)]
            public string Block1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_DATA_FIELD_LENGTH)]
            public string Block2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_DATA_FIELD_LENGTH)]
            public string Block3;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RTESwipeData
        {
            public RTEProtocolDevice DeviceType;
            public RTEProtocolMessageType MessageType;
            public byte BCC;
            public byte OCRFlagByte;
        }
        
        /// <summary>
        /// With Pack = 1 the leading HasData byte is followed directly by the Int32, with no
        /// padding. That gives 1 + 8 × 4 = 33 bytes per line.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RTEQALineData
        {
            public byte HasData;
            public Int32 CharCount;
            public Single LowerLineBoundary;
            public Single UpperLineBoundary;
            public Int32 RecognisedCount;
            public Single AverageStrokeWidth;
            public Single ThinnestStrokeWidth;
            public Single ThickestStrokeWidth;
            public Int32 NonContinuousCount;
        }

        /// <summary>
        /// Layout is 4 + 4 + 1 + 4 bytes of header followed by three 33-byte line records, 112
        /// bytes total. The single-byte ClearAreaPresent means the SpotCount that follows is
        /// unaligned.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RTEQAData
        {
            public Int32 CodelineCount;
            public Int32 ColumnCount;
            public byte ClearAreaPresent;
            public Int32 SpotCount;
            public RTEQALineData Line1;
            public RTEQALineData Line2;
            public RTEQALineData Line3;
        }
        
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TecsSwipeData
        {
            public TecsProtocolDevice DeviceType;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SwipeDataToSend
        {
            public Int32 puAAMVA;
        }

        /// <summary>
        /// Passed by ref to SwipeInitialise and SwipeUpdateSettings. Its nested structs are laid
        /// out inline in this order, so reordering fields here breaks the native view of the
        /// settings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct SwipeSettings
        {
            public HardwareSettings Hardware;
            public ConnectionSettings Connection;
            public ProtocolSettings Protocol;
            public SwipeDataToSend puDataToSend;
        }

        /// <summary>
        /// Two int enums, three UInt32 values and two single-byte flags, packed to 22 bytes. The
        /// flags are bytes rather than bool, so each marshals as one byte holding whatever value
        /// the caller sets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi , Pack = 1)]
        public struct HardwareSettings
        {
            public DeviceType DeviceType;
            public byte RebootOnFailedConnection;
            public UInt32 RebootRetryAttempts;
            public UInt32 RebootWaitTimeout;
            public UInt32 RecoverWaitTimeout;
            public ConnectionType ConnectionType;
            public byte USBAutoDetect;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ConnectionSettings
        {
            public UInt32 PortNumber;
            public UInt32 BaudRate;
            public UInt32 ByteSize;
            public ParityType Parity;
            public StopBitType StopBits;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct ProtocolSettings
        {
            /// <summary>
            /// Under CharSet.Ansi each char becomes one byte, giving a 260-byte inline buffer. The
            /// managed array must have 260 elements to match the declared layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
            public char[] ProtocolName;
            public UInt32 CommandTimeout;
            public ProtocolSettings_RTE RTE;
            public Int32 SendMagTrackErrors;
            public Int32 SendMagStartEndEvents;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ProtocolSettings_RTE
        {
            public byte UseBCC;
            public byte AutoSendEnableDevice;
        }

        /// <summary>
        /// Public callback type stored by Initialise. It receives the item kind and a managed
        /// object whose type depends on the data format and, for DF_STRUCT data, on the item.
        /// </summary>
        public delegate void DataDelegate(SwipeItem aDataItem, object aData);

        /// <summary>
        /// No StructLayout attribute, so the default sequential ANSI layout applies; with one
        /// field, packing makes no difference. The same shape repeats for the Code 128 and Code 39
        /// structs.
        /// </summary>
        public struct SwipeBarcodePDF417Data
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_BARCODE_DATA_FIELD_LENGTH)]
            public string DataField;
        }

        public struct SwipeBarcodeCode128Data
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_BARCODE_DATA_FIELD_LENGTH)]
            public string DataField;
        }

        public struct SwipeBarcodeCode39Data
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_BARCODE_DATA_FIELD_LENGTH)]
            public string DataField;
        }
        #endregion

        /// <summary>
        /// Standard ASCII control byte values, collected as named constants.
        /// </summary>
        public class ByteConstants
        {
            public const byte SOH = 0x01;
            public const byte STX = 0x02;
            public const byte ETX = 0x03;
            public const byte LF = 0x0A;
            public const byte CR = 0x0d;
            public const byte DLE = 0x10;
            public const byte ACK = 0x06;
            public const byte NACK = 0x15;
        }

        public class CuteProtocolByteConstants
        {
            public const byte SOD1 = 0x0e;
            public const byte EOD1 = 0x0f;
            public const byte SOD2 = 0x1c;
            public const byte EOD2 = 0x1d;
        }

        #region Enums
        /// <summary>
        /// Int-backed values count up from 0, and the type is sent inside HardwareSettings, so the
        /// numbering must stay in step with the native side. NUM_DEVICE_TYPES (6) is a count, not a
        /// device.
        /// </summary>
        public enum DeviceType : int
        {
            NO_DEVICE = 0,
            RTE670X_FAMILY,
            MAGTEK_MSR,
            TORRADOR_CR_SERIES,
            MSDT_TORRADOR_CR100_KBD,
            IDTECH_MSR,
            NUM_DEVICE_TYPES
        };
        public enum ConnectionType : int
        {
            UNKNOWN = 0,
            SERIAL,
            USB_VIRTUAL_COM,
            USB_HID,
            BT_SERIAL,
            NUM_CONNECTION_TYPES
        }
        public enum ParityType : int
        {
            NONE = 0,
            ODD,
            EVEN,
            MARK,
            SPACE
        }
        public enum StopBitType : int
        {
            ONE = 0,
            ONE_POINT_FIVE,
            TWO
        }
        /// <summary>
        /// Explicit values are sent to or received from the device as-is. UNKNOWN (0xFFFF) lies
        /// outside the single-byte range used by the other members, so it cannot clash with them.
        /// </summary>
        public enum CuteProtocolDevice : int
        {
            ATB = 0x41,
            MSR = 0x43,
            OCR = 0x4F, 
            UNKNOWN = 0xFFFF
        }
        public enum MuseProtocolDevice : int
        {
            ATB = 0x41,
            MSR = 0x43,
            OCR = 0x4F,
            UNKNOWN = 0xFFFF
        }
        /// <summary>
        /// Sequential from ISO_ABA = 0 to JIS_TYPE_2 = 7; inserting a member would shift every
        /// later value.
        /// </summary>
        public enum MagtekMsrProtocolCardType : int
        {
            ISO_ABA = 0,
            AAMVA,
            CADL,
            BLANK,
            OTHER,
            UNDETERMINED,
            NONE,
            JIS_TYPE_2
        }
        public enum RTEProtocolDevice : int
        {
            RESERVED = 0x21,
            DEVICE = 0x30,
            SERIAL = 0x31,
            ATB = 0x41,
            MSR = 0x43,
            OCR = 0x4F,
            SMARTCARD = 0x53,
            UNKNOWN = 0xFFFF
        }
        public enum RTEProtocolMessageType : int
        {
            COMMAND = 0x43,
            DATA = 0x44,
            ERROR_RESPONSE = 0x45,
            UNSOLICITED_DATA = 0x55
        }
        /// <summary>
        /// Track selector for RTE_Inquire. NONE is 0x00, while the specific tracks and ALL_TRACKS
        /// use the explicit byte values listed.
        /// </summary>
        public enum RTEProtocolTrackValue : int
        {
            NONE = 0x00,
            DEVICE_DEFAULT = 0x30,
            TRACK_ONE = 0x31,
            TRACK_TWO = 0x32,
            TRACK_THREE = 0x33,
            TRACK_FOUR = 0x34,
            ALL_TRACKS = 0x41
        }
        public enum TecsProtocolDevice : int
        {
            ATB = 0x41,
            MSR = 0x43,
            OCR = 0x4F,
            UNKNOWN = 0xFFFF
        }

        public enum RTEProtocolLEDStatus : int
        {
            OFF = 0x30,
            AMBER = 0x41,
            GREEN = 0x47,
            RED = 0x52
        }

        public enum RTEProtocolLEDOperation : int
        {
            NONE = 0x00,
            BLINK = 0x42,
            ON = 0x4F
        }

        public enum RTEProtocolBuzzerTone : int
        {
            PLAIN = 0x4F,
            WARBLE = 0x57
        }

        /// <summary>
        /// Each value equals the sequence number the native side passes to the data callback, which
        /// MarshalledDataCallback casts straight to this type. NUM_SWIPE_ITEMS (15) is a count, not
        /// an item.
        /// </summary>
        public enum SwipeItem : int
        {
            WHOLE_DATA = 0x00000000, 
            MESSAGE_CONTENT = 0x00000001, 
            OCR_CODELINE = 0x00000002, 
            MSR_DATA = 0x00000003, 
            SWIPE_BARCODE_PDF417 = 0x00000004,
            SWIPE_BARCODE_1D_128 = 0x00000005,
            SWIPE_BARCODE_1D_3_OF_9 = 0x00000006,
            ATB_DATA = 0x00000007, 
            RTE_QA_DATA = 0x00000008, 
            RTE_DATA = 0x00000009,
            MUSE_DATA = 0x0000000A,
            CUTE_DATA = 0x0000000B,
            MAGMSR_DATA = 0x0000000C,
            TECS_DATA = 0x0000000D,
            SWIPE_AAMVA_DATA = 0x0000000E,
            NUM_SWIPE_ITEMS = 0x0000000F
        }
        #endregion

        #region Initialisation
        /// <summary>
        /// The caller's callbacks are stored before the native call, so they stay set even if
        /// initialisation fails. A null callback makes the matching native delegate null, and the
        /// native side then gets no callback for that kind. On an enum-count mismatch only the
        /// returned code changes; native initialisation has already succeeded.
        /// </summary>
        public static ErrorCode Initialise(SwipeSettings aSwipeSettings, DataDelegate aDataCallback, FullPage.EventDelegate aEventCallback)
        {
            realDataCallback = aDataCallback;
            realEventCallback = aEventCallback;

            MulticastDelegate dataDelegate = null;
            MulticastDelegate eventDelegate = null;

            if (realDataCallback != null)
            {
                // The internal delegates live in static fields, so the garbage collector cannot
                // reclaim them while native code holds their function pointers.
                dataDelegate = internalDataCallback;
            }
            if (realEventCallback != null)
            {
                eventDelegate = internalEventCallback;
            }

            // aSwipeSettings is a by-value copy, so anything the native side writes through the
            // ref is not seen by the caller.
            ErrorCode result = LowLevelAPI.SwipeInitialise(ref aSwipeSettings, dataDelegate, eventDelegate, IntPtr.Zero);

            // Do high level enum check
            if (result == ErrorCode.NO_ERROR_OCCURRED)
            {
                // The native error-code count must equal the fixed 199, and the native event-code
                // count must equal the number of EventCode members. If, for example, 199 comes
                // back but the event count differs, the result becomes ERROR_MISMATCH_IN_AN_ENUM.
                if (!Marshaller.CheckEnumCount(LowLevelAPI.GetErrorCodeCount(), 199, "ErrorCode") ||
                    !Marshaller.CheckEnumCount(LowLevelAPI.GetEventCodeCount(), Enum.GetValues(typeof(EventCode)).Length, "EventCode"))
                {
                    result = ErrorCode.ERROR_MISMATCH_IN_AN_ENUM;
                }
            }

            return result;
        }

        public static ErrorCode Shutdown()
        {
            // Remove delegates
            realDataCallback = null;
            // Clearing both fields first makes MarshalledDataCallback and MarshalledEventCallback
            // return early for any call made during or after the native shutdown.
            realEventCallback = null;

            return LowLevelAPI.SwipeShutdown();
        }

        public static bool IsInitialised()
        {
            return LowLevelAPI.IsSwipeInitialised();
        }
        #endregion
        
        #region Settings
        /// <summary>
        /// Forwards a copy of the settings by ref. Write-backs from the native side are not
        /// returned to the caller.
        /// </summary>
        public static ErrorCode UpdateSettings(SwipeSettings aNewSettings)
        {
            return LowLevelAPI.SwipeUpdateSettings(ref aNewSettings);
        }
        #endregion

        #region RTE Commands
        /// <summary>
        /// Each RTE command passes its enum arguments straight through, so the native side receives
        /// the explicit byte values declared above.
        /// </summary>
        public static ErrorCode RTE_EnableDevice(RTEProtocolDevice aDevice)
        {
            return LowLevelAPI.SwipeRTE_EnableDevice(aDevice);
        }
        public static ErrorCode RTE_DisableDevice(RTEProtocolDevice aDevice)
        {
            return LowLevelAPI.SwipeRTE_DisableDevice(aDevice);
        }
        public static ErrorCode RTE_Inquire(RTEProtocolDevice aDevice, RTEProtocolTrackValue aTracks)
        {
            return LowLevelAPI.SwipeRTE_Inquire(aDevice, aTracks);
        }
        public static ErrorCode RTE_OperateLED(RTEProtocolDevice aDevice, RTEProtocolLEDStatus aStatus, RTEProtocolLEDOperation aOperation)
        {
            return LowLevelAPI.SwipeRTE_OperateLED(aDevice, aStatus, aOperation);
        }
        public static ErrorCode RTE_OperateBuzzer(RTEProtocolBuzzerTone aTone, UInt32 aTime)
        {
            return LowLevelAPI.SwipeRTE_OperateBuzzer(aTone, aTime);
        }
        public static ErrorCode RTE_ResetDevice(RTEProtocolDevice aDevice)
        {
            return LowLevelAPI.SwipeRTE_ResetDevice(aDevice);
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Created once in static initialisers and reused for every Initialise call, so repeated
        /// initialisation hands the native side the same function pointers.
        /// </summary>
        static private FullPage.LowLevel.DataDelegate internalDataCallback = new FullPage.LowLevel.DataDelegate(MarshalledDataCallback);
        static private Interop.EventDelegate internalEventCallback = new Interop.EventDelegate(MarshalledEventCallback);
        
        /// <summary>
        /// The caller's current callbacks, replaced by each Initialise and cleared by Shutdown. The
        /// marshalled callbacks read them on whichever thread the native side calls back on.
        /// </summary>
        static private DataDelegate realDataCallback = null;
        static private FullPage.EventDelegate realEventCallback = null;
        
        /// <summary>
        /// aParam is ignored. DF_STRUCT data is decoded per swipe item, while every other format
        /// goes through Marshaller.PtrToManagedObject using only the format and length.
        /// </summary>
        static private void MarshalledDataCallback(IntPtr aParam, int aSequenceNum, DataFormat aDataType, int aDataLen, IntPtr aDataPtr)
        {
            if (realDataCallback == null)
            {
                return;
            }

            Object value;
            if (aDataType == DataFormat.DF_STRUCT)
            {
                // Unknown spec until swipe type known (aSequenceNum)
                value = MarshalStructToObject(aSequenceNum, aDataLen, aDataPtr);
            }
            else
            {
                value = Marshaller.PtrToManagedObject(aDataType, aDataLen, aDataPtr);
            }

            // The cast does no range check, so an unexpected sequence number reaches the caller as
            // an unnamed SwipeItem value.
            SwipeItem item = (SwipeItem)aSequenceNum;

            realDataCallback(item, value);
        }

        /// <summary>
        /// Picks the Marshaller reader that matches the item's struct. WHOLE_DATA, MESSAGE_CONTENT,
        /// NUM_SWIPE_ITEMS and any out-of-range number hit the default case and return null, for
        /// example sequence 0 with DF_STRUCT data. The caller's callback is still invoked with that
        /// null.
        /// </summary>
        static private object MarshalStructToObject(int aSequenceNum, int aDataLen, IntPtr aDataPtr)
        {
            Object value = null;
            switch (aSequenceNum)
            {
                case ((int)SwipeItem.OCR_CODELINE):
                    value = Marshaller.PtrToCodelineData(aDataPtr, aDataLen);
                    break;
                case ((int)SwipeItem.MSR_DATA):
                    value = Marshaller.PtrToMsrData(aDataPtr, aDataLen);
                    break;
                case ((int)SwipeItem.SWIPE_BARCODE_PDF417):
                    value = Marshaller.PtrToSwipeBarcodePDF417Data(aDataPtr, aDataLen);
                    break;
                case ((int)SwipeItem.SWIPE_BARCODE_1D_128):
                    value = Marshaller.PtrToSwipeBarcodeCode128Data(aDataPtr, aDataLen);
                    break;
                case ((int)SwipeItem.SWIPE_BARCODE_1D_3_OF_9):
                    value = Marshaller.PtrToSwipeBarcodeCode39Data(aDataPtr, aDataLen);
                    break;
                case ((int)SwipeItem.ATB_DATA):
                    value = Marshaller.PtrToAtbData(aDataPtr, aDataLen);
                    break;
                case ((int)SwipeItem.RTE_QA_DATA):
                    value = Marshaller.PtrToRTEQAData(aDataPtr, aDataLen);
                    break;
                case ((int)SwipeItem.RTE_DATA):
                    value = Marshaller.PtrToRTESwipeData(aDataPtr, aDataLen);
                    break;
                case ((int)SwipeItem.MUSE_DATA):
                    value = Marshaller.PtrToMuseSwipeData(aDataPtr, aDataLen);
                    break;
                case ((int)SwipeItem.CUTE_DATA):
                    value = Marshaller.PtrToCuteSwipeData(aDataPtr, aDataLen);
                    break;
                case ((int)SwipeItem.MAGMSR_DATA):
                    value = Marshaller.PtrToMagtekMsrSwipeData(aDataPtr, aDataLen);
                    break;
                case ((int)SwipeItem.TECS_DATA):
                    value = Marshaller.PtrToTecsSwipeData(aDataPtr, aDataLen);
                    break;
                case ((int)SwipeItem.SWIPE_AAMVA_DATA):
                    value = Marshaller.PtrToAAMVAData(aDataPtr, aDataLen);
                    break;
                default:
                    break;
            }
            return value;
        }

        /// <summary>
        /// Ignores aParam and forwards only the event code, dropping the event when no caller
        /// callback is stored.
        /// </summary>
        static private void MarshalledEventCallback(IntPtr aParam, EventCode aEventType)
        {
            if (realEventCallback == null)
            {
                return;
            }
            
            realEventCallback(aEventType);
        }
        #endregion
    }
}
