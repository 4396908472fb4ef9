/*
 * Mirrors the native data-send settings: what to send, per-image file names, transport choices,
 * startup state and nested RFID and UHF options. Flags holds bit masks that are ORed together, so
 * CODELINE | VISIBLEIMAGE is 0x3.
 */
using System;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers.FullPage
{
    [StructLayoutAttribute( LayoutKind.Sequential, Pack = 1 )]
    public struct DataSendSet
    {
        /// <summary>
        /// 260 is the classic Windows path limit, and each file-name field is a fixed inline block
        /// of 260 chars.
        /// </summary>
        private const int MAX_PATH = 260;
        public Int32 send;
        public Int32 special;
        public Int32 sendRear;

        public Int32 compression;
        public Single size;

        [MarshalAs( UnmanagedType.ByValArray, SizeConst = MAX_PATH )]
        public char[] IRFname;
        [MarshalAs( UnmanagedType.ByValArray, SizeConst = MAX_PATH )]
        public char[] UVFname;
        [MarshalAs( UnmanagedType.ByValArray, SizeConst = MAX_PATH )]
        public char[] VisFname;
        [MarshalAs( UnmanagedType.ByValArray, SizeConst = MAX_PATH )]
        public char[] PhotoFname;
        [MarshalAs( UnmanagedType.ByValArray, SizeConst = MAX_PATH )]
        public char[] Reserved1Fname;
        [MarshalAs( UnmanagedType.ByValArray, SizeConst = MAX_PATH )]
        public char[] Reserved2Fname;

        /// <summary>
        /// sendSerial and sendSockets are single bytes, so with Pack = 1 sendWaitTime starts two
        /// bytes after them with no padding.
        /// </summary>
        public Byte sendSerial;
        public Byte sendSockets;
        public Int32 sendWaitTime;
        public Byte puTrueColourUV;
        public Int32 enabled;
        public ReaderState startupState;

        /// <summary>
        /// I1 stores the bool as one byte instead of four.
        /// </summary>
        [MarshalAs( UnmanagedType.I1 )]
        public Boolean autoDisableAfterRead;

        public RFIDDataToSend rfid;
        public Byte progress;

        public ImageFormats imageFormat;
        public UHFDataToSend uhf;

        public Int32 autoOrientation;
        public Int32 sendDCA;

        public class Flags
        {
            public const int CODELINE = 0x00000001;
            public const int VISIBLEIMAGE = 0x00000002;
            public const int IRIMAGE = 0x00000004;
            public const int UVIMAGE = 0x00000008;
            public const int COAXVIS = 0x00000010;
            /// <summary>
            /// RESERVED1 has the same value as COAXVIS, and RESERVED2 the same as COAXIR, so a test
            /// for one mask also matches the other.
            /// </summary>
            public const int RESERVED1 = 0x00000010;
            public const int PHOTOIMAGE = 0x00000020;
            public const int CHECKSUM = 0x00000080;
            public const int BARDATA = 0x00000100;
            public const int COAXIR = 0x00000200;
            public const int RESERVED2 = 0x00000200;
            public const int QA = 0x00000400;
            public const int SECURITYCHECK = 0x00000800;
            public const int SMARTCARD = 0x00002000;
            public const int DOCMARKERS = 0x00004000;
            /// <summary>
            /// AUTHENTICATION sits at 0x20000, above OVDIMAGE1 and OVDIMAGE2 even though it is
            /// listed before them.
            /// </summary>
            public const int AUTHENTICATION = 0x00020000;
            public const int OVDIMAGE1 = 0x00008000;
            public const int OVDIMAGE2 = 0x00010000;
            public const int BARCODEIMAGE = 0x00040000;
            public const int SWIPE = 0x00080000;
            public const int AAMVA = 0x00100000;
            public const int CHECKSUMEXTENDED = 0x00200000;
            public const int UHF = 0x00400000;
            public const int MAGDATA = 0x00800000;
            /// <summary>
            /// The DCA masks reuse low bits already held by other masks; DCAINPSECTION equals
            /// CODELINE, so the two cannot be told apart within one value.
            /// </summary>
            public const int DCAINPSECTION = 0x00000001;
            public const int DCAAUTHENTICATION = 0x00000004;
            public const int DCAIDENTIFYRESULT = 0x00000008;
            public const int DCACOMPLETIONRESULT = 0x00000010;
            public const int DCAVERIFIERRESULT = 0x00000020;
        }

    }
}
