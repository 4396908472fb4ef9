/*
 * Native entry points of the high-level reader library, each bound by DllImport with Cdecl and
 * ANSI strings, most of them returning an ErrorCode. The calls cover setup (enum counts,
 * Initialise and the callback setters), running the reader (state, waiting, reading, forced
 * reads), fetching results (GetDataCount, then GetData per index), settings, plugins, scanners,
 * logging and error text. Delegates handed to Initialise and to the setters become native function
 * pointers. The P/Invoke marshaller does not keep those delegates alive after the call, so the
 * caller must hold a reference to each for as long as native code may call it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using TORRADOR.Readers.FullPage;

namespace TORRADOR.Readers.Interop
{
    /// <summary>
    /// Native entry points of the high-level reader API, called by FullPage.Reader.
    /// </summary>
    internal class HighLevelAPI
    {
        // bool parameters, ref bool and bool returns keep the default 4-byte Win32 BOOL marshalling
        // (no MarshalAs); native code declares them int (int* for ref bool).

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetErrorCodeCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int GetErrorCodeCount();

        /// <summary>
        /// Like GetErrorCodeCount, returns the size of a native enum as a plain int, here the one
        /// EventCode mirrors.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetEventCodeCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int GetEventCodeCount();

        /// <summary>
        /// Size of the native data-type enum; DataType names 183 kinds, numbered 0 to 182.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetDataTypeCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int GetDataTypeCount();

        /// <summary>
        /// The four callback slots are typed MulticastDelegate, so any delegate compiles here, and
        /// a delegate of the wrong shape shows up only when native code calls it. The Interop
        /// shapes in Delegates.cs take aParam first, with the same type as the aParam passed here.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_Initialise", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode Initialise(MulticastDelegate aDataCallback, MulticastDelegate aEventCallback, MulticastDelegate aErrorCallback, MulticastDelegate aCertificateCallback, bool aProcessMessages, bool aProcessInputMessages, IntPtr aParam);

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_Shutdown", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode Shutdown();

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_Reset", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode Reset();

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsInitialised", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool IsInitialised();

        /// <summary>
        /// The native int comes back cast straight to ReaderState, so it may be an unnamed value.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetState", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ReaderState GetState();

        /// <summary>
        /// aNewState crosses as its int value.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SetState", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SetState(ReaderState aNewState, bool aForceRedetect);

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ForceRead", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ForceRead();

        /// <summary>
        /// Takes FullPage.SignRequestDelegate itself, which carries its own Cdecl attribute and no
        /// aParam. Reader.MarshalledSignRequestCallback has that signature and returns false when
        /// no caller callback is set.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SetSignRequestCallback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SetSignRequestCallback(SignRequestDelegate aSignRequestCallback);

        /// <summary>
        /// Takes the Interop shape with aParam and aSequenceNum, not the
        /// FullPage.RFPasswordDelegate the caller writes.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SetRFPasswordCallback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SetRFPasswordCallback(Interop.RFPasswordDelegate aRFPasswordCallback);

        /// <summary>
        /// Like the sign request setter, takes the caller-facing FullPage delegate directly.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SetWarningCallback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SetWarningCallback(WarningDelegate aWarningCallback);

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsDocumentOnWindow", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool IsDocumentOnWindow();

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_WaitForDocumentOnWindow", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode WaitForDocumentOnWindow(int aTimeout);

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ReadDocument", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ReadDocument();

        /// <summary>aDataLength: in, the size of the aData buffer; out, the length written or, with ERROR_STRING_BUFFER_TOO_SMALL, the length needed.</summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode GetData(DataType aDataType, IntPtr aData, ref int aDataLength, int aIndex);

        /// <summary>
        /// The count written to aItemCount pairs with GetData's aIndex. For each item, GetData can
        /// be called once with a guess and, on ERROR_STRING_BUFFER_TOO_SMALL, again with a buffer
        /// of the length it reported.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetDataCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode GetDataCount(DataType aDataType, ref int aItemCount);

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ClearData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ClearData();

        /// <summary>
        /// Uses the Interop shape with aParam, while callers write FullPage.SkipPluginDelegate,
        /// which takes only the name.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_InitialiseSkipPlugin", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode InitialiseSkipPlugin(Interop.SkipPluginDelegate aSkipPluginCallback);

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFAbort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFAbort();

        /// <summary>
        /// Native code fills the caller's Box in place through the reference.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetDocumentPosition", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode GetDocumentPosition(ref Box aPositionOut);

        /// <summary>aSize: in, Marshal.SizeOf(aSettings), the number of bytes native code may fill.</summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetSettings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode GetSettings(ref Interop.ReaderSettings aSettings, ref int aSize);

        /// <summary>
        /// Unlike GetSettings, no size travels with the struct, so the managed ReaderSettings
        /// layout must match what native code reads.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_UpdateSettings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode UpdateSettings(ref Interop.ReaderSettings aSettings);

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SaveSettings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SaveSettings();

        /// <summary>
        /// The path is a raw pointer, so the caller creates the native string before the call and
        /// frees it afterwards; the marshaller does neither.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_WriteTextfileSettings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode WriteTextfileSettings(ref Interop.ReaderSettings aSettings, IntPtr aPathFileName);

        /// <summary>
        /// The plugin name is a caller-owned native string, as with the path in
        /// WriteTextfileSettings.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_EnablePlugin", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode EnablePlugin(IntPtr aPluginName, bool aEnabled);

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsPluginEnabled", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode IsPluginEnabled(IntPtr aPluginName, ref bool aEnabled);

        /// <summary>
        /// With CharSet.Ansi the StringBuilder is passed as a char buffer. aPluginNameLength must
        /// not exceed the builder's Capacity, and on return it holds the length used or needed.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetPluginName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode GetPluginName(StringBuilder aPluginName, ref int aPluginNameLength, int aPluginIndex);

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SetPluginOrder", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SetPluginOrder(IntPtr aPluginName, int aOrder);

        /// <summary>
        /// Unlike GetPluginName, the buffer size goes in by value and the length used comes back in
        /// a separate ref int.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetConnectedScanners", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode GetConnectedScanners(StringBuilder aSerialNumbers, int aBufferLength, ref int aLengthUsed);

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SelectScanner", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SelectScanner(IntPtr aSerialNumber);

        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_EnableLogging", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode EnableLogging(bool aEnabled, int aLogLevel, int aLogMask, IntPtr aFileName);

        /// <summary>
        /// The returned ErrorCode reports this query itself, for example a message buffer that is
        /// too small. aErrorCode receives the stored error, and aErrorMessage follows the same
        /// StringBuilder length rule as GetPluginName.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetLastError", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode GetLastError(ref ErrorCode aErrorCode, StringBuilder aErrorMessage, ref int aErrorMessageLength);

        /// <summary>
        /// Both location and message are caller-owned native strings.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_LogMessage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode LogMessage(int aLevel, int aMask, IntPtr aLocation, IntPtr aMessage);

        /// <summary>
        /// Turns a given code into its text, with the same in-out length handling as GetLastError.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetErrorMessage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode GetErrorMessage(ErrorCode aErrorCode, StringBuilder aErrorMessage, ref int aErrorMessageLength);

        /// <summary>
        /// aLight is a DataType image kind; ImageFormats names no members, so aImageFormat is
        /// always a cast integer.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_CaptureImage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode CaptureImage(DataType aLight, ImageFormats aImageFormat, int aCompression, bool aCropWithExistingLocate, bool aRaw, bool aAntiGlare);

        /// <summary>
        /// The directory path is a caller-owned native string.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_LoadAndProcessFromScanDirectory", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode LoadAndProcessFromScanDirectory(IntPtr aDirectoryPath, bool aSendDataFlag);
    }
}
