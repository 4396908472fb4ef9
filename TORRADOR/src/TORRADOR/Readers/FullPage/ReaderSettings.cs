/*
 * Builds a managed snapshot of the reader settings from the interop structure. The constructor
 * turns each native directory pointer into a string with Marshal.PtrToStringAnsi and copies every
 * settings struct by assignment. Reader.GetSettings hands one of these out, as DocumentReader's
 * event helper shows when settings are initialised.
 */
using System.Runtime.InteropServices;

using static TORRADOR.Readers.Modules.Swipe;

namespace TORRADOR.Readers.FullPage
{
  /// <summary>
  /// Structure encapsulating all of the settings for every component of the reader.  This is the top
  /// level structure, used by all other reader interfaces and has no unmanaged equivalent.
  /// </summary>
  public struct ReaderSettings
  {
    // directories
    public readonly string puReaderDir;
    /// <summary>
    /// The directory strings are readonly, so they are set only by the constructor, while the
    /// settings structs below stay writable on a copy.
    /// </summary>
    public readonly string puExeDir;
    public readonly string puBinDir;
    public readonly string puCfgDir;
    public readonly string puPluginDir;
    public readonly string puDataDir;
    public readonly string puLogDir;

    // Directory to layout databases
    public readonly string puLayoutDatabaseDir;

    // settings to the individual reader components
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

    /// <summary>
    /// Every one of the 26 fields is assigned here, so a new field needs its own line here to carry
    /// its value over.
    /// </summary>
    internal ReaderSettings(Interop.ReaderSettings aUnmanagedSettings)
    {
      // set directories
      this.puBinDir = Marshal.PtrToStringAnsi(aUnmanagedSettings.puBinDir);
      this.puCameraSettings = aUnmanagedSettings.puCameraSettings;
      // PtrToStringAnsi reads a null-terminated ANSI string at the pointer and gives null for a
      // zero pointer.
      this.puCfgDir = Marshal.PtrToStringAnsi(aUnmanagedSettings.puCfgDir);
      this.puDataDir = Marshal.PtrToStringAnsi(aUnmanagedSettings.puDataDir);
      // Struct fields are copied by value, but array fields inside them, such as the file-name
      // arrays of DataSendSet, still refer to the same arrays as the interop structure.
      this.puDataToSend = aUnmanagedSettings.puDataToSend;
      this.puDocDetectSettings = aUnmanagedSettings.puDocDetectSettings;
      this.puDocumentPositionSettings = aUnmanagedSettings.puDocumentPositionSettings;
      this.puDocumentPositionSettingsSide2 = aUnmanagedSettings.puDocumentPositionSettingsSide2;
      this.puExeDir = Marshal.PtrToStringAnsi(aUnmanagedSettings.puExeDir);
      this.puImageSettings = aUnmanagedSettings.puImageSettings;
      this.puImgDebug = aUnmanagedSettings.puImgDebug;
      this.puLedSettings = aUnmanagedSettings.puLedSettings;
      this.puOcrSettings = aUnmanagedSettings.puOcrSettings;
      this.puDirtDetectSettings = aUnmanagedSettings.puDirtDetectSettings;
      this.puOcrUserSettings = aUnmanagedSettings.puOcrUserSettings;
      this.puPhotoSettings = aUnmanagedSettings.puPhotoSettings;
      this.puPluginDir = Marshal.PtrToStringAnsi(aUnmanagedSettings.puPluginDir);
      this.puReaderDir = Marshal.PtrToStringAnsi(aUnmanagedSettings.puReaderDir);
      this.puLogDir = Marshal.PtrToStringAnsi(aUnmanagedSettings.puLogDir);
      this.puRFIDSettings = aUnmanagedSettings.puRFIDSettings;
      this.puSoundSettings = aUnmanagedSettings.puSoundSettings;
      this.puLoggingSettings = aUnmanagedSettings.puLoggingSettings;
      this.puSwipeSettings = aUnmanagedSettings.puSwipeSettings;
      this.puUHFSettings = aUnmanagedSettings.puUHFSettings;
      this.puDocProcessingSettings = aUnmanagedSettings.puDocProcessingSettings;
      // Each assignment reads only its own source field, so the order of these lines does not
      // affect the result.
      this.puLayoutDatabaseDir = Marshal.PtrToStringAnsi(aUnmanagedSettings.puLayoutDatabaseDir);
    }
  }
}
