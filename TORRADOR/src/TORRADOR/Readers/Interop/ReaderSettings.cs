/*
 * Describes the reader configuration as one packed block for native calls: eight directory
 * pointers followed by the per-module settings structs, which are embedded by value.
 */
using System;
using System.Runtime.InteropServices;
using TORRADOR.Readers.FullPage;
using static TORRADOR.Readers.Modules.Swipe;

namespace TORRADOR.Readers.Interop
{
    /// <summary>
    /// Native form of FullPage.ReaderSettings: the directories are pointers to ANSI strings.
    /// The native library reads the same layout, so field order and packing must not change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ReaderSettings
    {
        /// <summary>
        /// Eight pointers come first, so with Pack = 1 the first settings struct starts at 8 ×
        /// IntPtr.Size bytes: 32 in a 32-bit process and 64 in a 64-bit one.
        /// </summary>
        public IntPtr puReaderDir;
        public IntPtr puExeDir;
        public IntPtr puBinDir;
        public IntPtr puCfgDir;
        public IntPtr puPluginDir;
        public IntPtr puDataDir;
        public IntPtr puLogDir;
        public IntPtr puLayoutDatabaseDir;

        /// <summary>
        /// Each nested struct's own layout is part of this one, so changing any of those structs
        /// shifts every later field. DocPositionSettings appears twice, once for each side.
        /// </summary>
        public CameraSettings puCameraSettings;
        public DocDetectSettings puDocDetectSettings;
        public DocPositionSettings puDocumentPositionSettings;
        public DocPositionSettings puDocumentPositionSettingsSide2;
        public ImgSettings puImageSettings;
        public PhotoSettings puPhotoSettings;
        public OCRSettings puOcrSettings;
        public OCRUserSettings puOcrUserSettings;
        public DirtDetectSet puDirtDetectSettings;
        public SoundSettings puSoundSettings;
        public LedSettings puLedSettings;
        public RFIDSettings puRFIDSettings;
        public ImageDebug puImgDebug;
        public DataSendSet puDataToSend;
        public LoggingSettings puLoggingSettings;
        public SwipeSettings puSwipeSettings;
        public UHFSettings puUHFSettings;
        public DocProcessingSettings puDocProcessingSettings;
    }
}
