/*
 * Binds the managed reader code to functions exported by the native TORRADORReaderHighLevelAPI
 * library, with one extern static method per export, grouped under comments naming the calling
 * file. Each declaration fixes its export name through EntryPoint, so a managed method can be
 * renamed without breaking the binding. The parameter list, though, must keep the native order and
 * sizes, because nothing checks it at compile time. Most calls report status as ErrorCode, state
 * queries return bool and counters return int, and many calls share one tail of parameters: a
 * callback delegate, an opaque aParam, a sequence number and an aEvent handle. Parameterless
 * queries such as IsCameraInitialised can only answer from state the native library keeps between
 * calls, since this class declares no fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.Modules;

namespace TORRADOR.Readers.Interop
{
    /// <summary>
    /// Native entry points of the low-level reader API, called by the Modules classes and by FullPage.Reader.
    /// Same library and entry-point convention as HighLevelAPI.
    /// </summary>
    internal class LowLevelAPI
    {
        // bool parameters, ref bool and bool returns keep the default 4-byte Win32 BOOL marshalling
        // (no MarshalAs); native code declares them int (int* for ref bool).

        // FullPage/Reader.cs
        /// <summary>Reader.cs discards the results of the document calls, so they are declared void.</summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_InsertDocument", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void InsertDocument();

        /// <summary>
        /// Like InsertDocument, it takes no arguments and returns nothing, so this declaration
        /// gives the managed side no way to see whether the native call worked.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_EjectDocument", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void EjectDocument();

        /// <summary>
        /// Parameterless and void; whatever this clears is held by the native library, since this
        /// class declares no fields of its own.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ClearDocumentCounter", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void ClearDocumentCounter();

        /// <summary>
        /// Returns the count as a plain int rather than an ErrorCode, so no status value comes back
        /// alongside it.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetDocumentCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int GetDocumentCount();

        /// <summary>
        /// Declared void and parameterless, so calling it only signals the native side and nothing
        /// comes back to check.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_DocumentProcessingComplete", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void DocumentProcessingComplete();

        // Modules/Plugins.cs
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImagePluginLoad", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImagePluginLoad(IntPtr aFileName, IntPtr aIniFileDir, ref IntPtr aDecoderHandle, IntPtr aMSDPath);

        /// <summary>
        /// The decoder handle goes in by value here, whereas ImagePluginLoad takes it by ref so the
        /// native code can write one back. IntPtr.Zero or a stale handle reaches native code
        /// unchecked.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImagePluginUnload", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImagePluginUnload(IntPtr aDecoderHandle);

        /// <summary>
        /// Both callback parameters are typed MulticastDelegate, so any delegate compiles, and the
        /// marshaller builds a function pointer from the delegate's runtime type. That type needs a
        /// cdecl UnmanagedFunctionPointer attribute and a signature matching what native code
        /// calls. The marshaller keeps a delegate alive only for the duration of this call. If the
        /// native side calls back after it returns, the caller must hold its own reference, or the
        /// garbage collector may free the thunk.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImagePluginDecode", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImagePluginDecode(bool aBlocking, IntPtr aDecoderHandle, IntPtr aInputImage, IntPtr aDocumentCodeline, int aImageId, IntPtr aDecoderInfoName, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent, MulticastDelegate aSkipCallback);

        /// <summary>
        /// ImageSettings is passed by reference, so native code reads and writes the caller's
        /// struct in place; the managed side sets no valid range for aIndex.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImagePluginGetImageSettings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImagePluginGetImageSettings(IntPtr aDecoderHandle, ref ImageSettings aImageSettings, int aIndex);

        /// <summary>
        /// The StringBuilder is marshalled as an ANSI character buffer sized from its Capacity and
        /// copied back on return, so aImageNamesLength should not exceed that capacity. For
        /// example, a builder created with capacity 256 pairs with a length of 256 or less.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImagePluginGetRequiredImages", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImagePluginGetRequiredImages(IntPtr aDecoderHandle, IntPtr aDecoderInfoName, StringBuilder aImageNames, int aImageNamesLength);

        // Modules/Imaging.cs
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImageProcessingInitialise", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImageProcessingInitialise(ref CameraSettings aCamSettings, IntPtr aReaderDir, ref DirtDetectSet aDirtDetectSettings, ref ImgSettings aImgSettings);

        /// <summary>
        /// Counterpart of ImageProcessingInitialise; it returns ErrorCode, so a failed shutdown is
        /// reported rather than silent.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImageProcessingShutdown", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImageProcessingShutdown();

        /// <summary>
        /// Any nonzero native value reads as true under the BOOL convention noted above.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsImageProcessingInitialised", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool IsImageProcessingInitialised();

        /// <summary>
        /// Parameterless like IsImageProcessingInitialised; the answer is a snapshot of native
        /// state at the moment of the call.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsImageProcessingActive", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool IsImageProcessingActive();

        /// <summary>
        /// Takes no arguments, so it acts on whatever queue the native imaging side holds, not on
        /// one the caller names.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImageProcessingCancelQueue", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImageProcessingCancelQueue();

        /// <summary>
        /// aOutputImage is ref IntPtr: its value is passed in, and whatever pointer the native code
        /// writes is copied back to the caller's variable. The managed side neither frees nor
        /// tracks that pointer.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImageCropToCodeline", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImageCropToCodeline(IntPtr aInputImage, ref IntPtr aOutputImage);

        /// <summary>
        /// Differs from ImageCropToCodeline only by the trailing ref Box aCodelineLocation, which
        /// is bound to its own export.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImageCropToCodelineEx", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImageCropToCodelineEx(IntPtr aInputImage, ref IntPtr aOutputImage, ref Box aCodelineLocation);

        /// <summary>
        /// PhotoSettings goes by reference, so it serves as both input and output. The input image
        /// pointer is passed unchanged and must stay valid for the whole call.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImageCropToPhoto", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImageCropToPhoto(IntPtr aInputImage, ref IntPtr aOutputImage, ref PhotoSettings aSettings);

        /// <summary>
        /// Takes twelve parameters whose order must match the native prototype exactly; under cdecl
        /// a missing or swapped argument is not detected and corrupts what native code reads. The
        /// four ref Box outputs and the ref int counters aRotationFound and aEyeCount are written
        /// through pointers straight into the caller's variables.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImageCropToFace", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImageCropToFace(IntPtr aInputImage, ref IntPtr aOutputImage, bool aTryAllRotationsNeeded, int aRotationsNeeded, ref int aRotationFound, ref Box aFaceLocation, ref Box aCropLocation, ref Box aFaceLocationRotated, ref Box aCropLocationRotated, bool aCropToPhoto, int aScaleFactor, ref int aEyeCount);

        /// <summary>
        /// Takes sixteen parameters. aTooLight, aDocUpsideDown, aThresholdUsed and aDirtPosn are
        /// ref outputs written through pointers. aDataCallback, aParam, aSequenceNum and aEvent
        /// form the callback tail also used by camera, RF and plugin calls, followed here by three
        /// more ref settings structs.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImageReadCodeline", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImageReadCodeline(bool aBlocking, IntPtr aInputImage, bool aVisibleLight, ref OCRSettings aOCRSettings, ref OCRUserSettings aOCRUserSettings, ref Box aDocPosition, ref bool aTooLight, ref bool aDocUpsideDown, ref int aThresholdUsed, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent, ref ImgSettings aImgSettings, ref DocPositionSettings aDocPosSettings, ref int aDirtPosn);

        /// <summary>
        /// Identical to ImageReadCodeline with ref Box aCodelineLocation appended as a seventeenth
        /// argument; every earlier argument keeps its position.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImageReadCodelineEx", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImageReadCodelineEx(bool aBlocking, IntPtr aInputImage, bool aVisibleLight, ref OCRSettings aOCRSettings, ref OCRUserSettings aOCRUserSettings, ref Box aDocPosition, ref bool aTooLight, ref bool aDocUpsideDown, ref int aThresholdUsed, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent, ref ImgSettings aImgSettings, ref DocPositionSettings aDocPosSettings, ref int aDirtPosn, ref Box aCodelineLocation);

        /// <summary>
        /// Extends ImageReadCodeline with IntPtr aInputImageRear and ref bool aDocRearSide after
        /// aDirtPosn, for 18 arguments in all. The rear image pointer, like the front one, is
        /// passed unchanged, so both buffers must stay valid at least for the call.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImageReadCodelineTwoSided", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImageReadCodelineTwoSided(bool aBlocking, IntPtr aInputImage, bool aVisibleLight, ref OCRSettings aOCRSettings, ref OCRUserSettings aOCRUserSettings, ref Box aDocPosition, ref bool aTooLight, ref bool aDocUpsideDown, ref int aThresholdUsed, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent, ref ImgSettings aImgSettings, ref DocPositionSettings aDocPosSettings, ref int aDirtPosn, IntPtr aInputImageRear, ref bool aDocRearSide);

        /// <summary>
        /// Combines both extensions, with the two-sided arguments first and ref Box
        /// aCodelineLocation last, for 19 arguments. A declaration that put these trailing
        /// additions in a different order from the native export would still compile.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImageReadCodelineTwoSidedEx", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImageReadCodelineTwoSidedEx(bool aBlocking, IntPtr aInputImage, bool aVisibleLight, ref OCRSettings aOCRSettings, ref OCRUserSettings aOCRUserSettings, ref Box aDocPosition, ref bool aTooLight, ref bool aDocUpsideDown, ref int aThresholdUsed, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent, ref ImgSettings aImgSettings, ref DocPositionSettings aDocPosSettings, ref int aDirtPosn, IntPtr aInputImageRear, ref bool aDocRearSide, ref Box aCodelineLocation);

        /// <summary>
        /// aBitmap and aCodeline are raw pointers passed unchanged, so their format and termination
        /// are whatever the caller built. The check result comes back through ref int aResult,
        /// separate from the ErrorCode return, so both need reading.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImagePerformSecurityCheck", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImagePerformSecurityCheck(IntPtr aBitmap, IntPtr aCodeline, ref int aResult);

        /// <summary>
        /// As with ImagePerformSecurityCheck, the outcome lands in aResult; since it is passed by
        /// ref, the caller's variable keeps its prior value if native code does not write it.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ValidateCheckDigits", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ValidateCheckDigits(IntPtr aCodeline, ref int aResult);

        /// <summary>With aOutBuffer IntPtr.Zero only the size needed is returned in aOutBufferLength.</summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImageConvertFormat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImageConvertFormat(int aDestinationFormat, IntPtr aInBuffer, int aInBufferLength, IntPtr aOutBuffer, ref int aOutBufferLength);

        /// <summary>
        /// Takes 17 parameters. aGammaValue is marshalled as a 4-byte float and the int parameters
        /// as 4-byte ints. aLight, aLightingBanks, aOperations, aDMQuality and aCorrectionMatrix
        /// are plain numbers here, and the managed side applies no range check to them.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImagePostProcessImage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImagePostProcessImage(bool aBlocking, IntPtr aInputImage, int aLight, int aLightingBanks, bool aColour, int aOperations, int aDMQuality, int aCorrectionMatrix, float aGammaValue, ref CameraSettings aCamSettings, ref DocDetectSettings aDocDetectSettings, ref Box aDocPosition, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent, ref DocPositionSettings aDocPosSettings);

        /// <summary>
        /// Inserts ref Box aDocPositionSide2 right after aDocPosition and appends ref
        /// DocPositionSettings aDocPosSettingsSide2 at the end, so the two-sided form is not simply
        /// the one-sided list plus a suffix. Its 19 arguments must keep their positions to match
        /// the native export.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_ImagePostProcessImageTwoSided", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode ImagePostProcessImageTwoSided(bool aBlocking, IntPtr aInputImage, int aLight, int aLightingBanks, bool aColour, int aOperations, int aDMQuality, int aCorrectionMatrix, float aGammaValue, ref CameraSettings aCamSettings, ref DocDetectSettings aDocDetectSettings, ref Box aDocPosition, ref Box aDocPositionSide2, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent, ref DocPositionSettings aDocPosSettings, ref DocPositionSettings aDocPosSettingsSide2);

        // Modules/Camera.cs
        /// <summary>aStartSuspended is a byte (0 or 1), as Camera.Initialise passes it; aReaderDir is marshalled as an ANSI string.</summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_CameraInitialise", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode CameraInitialise(ref CameraSettings aSettings, string aReaderDir, byte aStartSuspended);

        /// <summary>
        /// Parameterless shutdown matching CameraInitialise; ErrorCode tells whether it succeeded.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_CameraShutdown", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode CameraShutdown();

        /// <summary>
        /// Takes CameraSettings by reference, so a resume can pass settings different from those
        /// given to CameraInitialise; the struct layout must match the native definition.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_CameraResume", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode CameraResume(ref CameraSettings aSettings);

        /// <summary>
        /// Takes no arguments, unlike CameraResume, so no settings are passed here.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_CameraSuspend", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode CameraSuspend();

        /// <summary>
        /// Void and parameterless, so it cannot report failure, unlike most camera calls, which
        /// return ErrorCode.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_TurnOffIllum", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void TurnOffIllum();

        /// <summary>
        /// Takes fifteen arguments, including three MulticastDelegate callbacks and no sequence
        /// number. Each delegate object must stay referenced from managed code for as long as
        /// native code may still invoke it, since the marshaller only guarantees its lifetime for
        /// this call. aFlashIllum goes as a plain int.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_CameraDetectDocument", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode CameraDetectDocument(bool aBlocking, bool aUseUV, bool aQA, ref Box aDocPosition, ref CameraSettings aCamSettings, ref OCRUserSettings aOCRUserSettings, ref DocDetectSettings aDocDetectSettings, MulticastDelegate aDocFoundCallback, MulticastDelegate aDocRemovedCallback, MulticastDelegate aValidateDocPosCallback, IntPtr aParam, IntPtr aEvent, ref DocPositionSettings aDocPosSettings, ref ImgSettings aImgSettings, int aFlashIllum);

        /// <summary>
        /// Unlike CameraDetectDocument, aBlocking sits in the middle of the list rather than first,
        /// and there is no callback. The found flag comes back through ref bool aDocFound.
        /// Reordering this list to match the other calls would break the binding.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_LocateDocument", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode LocateDocument(bool aUseUV, bool aQA, ref Box aDocPosition, ref bool aDocFound, ref CameraSettings aCamSettings, ref OCRUserSettings aOCRUserSettings, ref DocDetectSettings aDocDetectSettings, bool aBlocking, IntPtr aEvent, ref DocPositionSettings aDocPosSettings, ref ImgSettings aImgSettings);

        /// <summary>
        /// Two-sided variant that inserts the side-two Box and DocPositionSettings next to their
        /// first-side counterparts, for 17 arguments. The three callbacks carry the same lifetime
        /// requirement as in CameraDetectDocument.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_CameraDetectDocumentTwoSided", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode CameraDetectDocumentTwoSided(bool aBlocking, bool aUseUV, bool aQA, ref Box aDocPosition, ref Box aDocPositionSide2, ref CameraSettings aCamSettings, ref OCRUserSettings aOCRUserSettings, ref DocDetectSettings aDocDetectSettings, MulticastDelegate aDocFoundCallback, MulticastDelegate aDocRemovedCallback, MulticastDelegate aValidateDocPosCallback, IntPtr aParam, IntPtr aEvent, ref DocPositionSettings aDocPosSettings, ref DocPositionSettings aDocPosSettingsSide2, ref ImgSettings aImgSettings, int aFlashIllum);

        /// <summary>
        /// Keeps the LocateDocument order, with the side-two Box after aDocPosition and the
        /// side-two DocPositionSettings after the first, for 13 arguments; aBlocking still sits in
        /// the middle.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_LocateDocumentTwoSided", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode LocateDocumentTwoSided(bool aUseUV, bool aQA, ref Box aDocPosition, ref Box aDocPositionSide2, ref bool aDocFound, ref CameraSettings aCamSettings, ref OCRUserSettings aOCRUserSettings, ref DocDetectSettings aDocDetectSettings, bool aBlocking, IntPtr aEvent, ref DocPositionSettings aDocPosSettings, ref DocPositionSettings aDocPosSettingsSide2, ref ImgSettings aImgSettings);

        /// <summary>
        /// Passes BrightnessSettings and CameraSettings by reference ahead of the usual callback
        /// tail; aLight and aLightingBanks are plain ints with no range check on this side.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_CameraTakeSnapshot", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode CameraTakeSnapshot(bool aBlocking, int aLight, int aLightingBanks, ref BrightnessSettings aBrightnessSettings, ref CameraSettings aCamSettings, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Reports native state only; the managed class keeps no flag of its own to compare with.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsCameraInitialised", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool IsCameraInitialised();

        /// <summary>
        /// Paired by name with CameraSuspend and CameraResume; the value reflects native state at
        /// the moment of the call.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsCameraSuspended", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool IsCameraSuspended();

        /// <summary>
        /// A separate export from IsCameraInitialised and IsCameraSuspended, so reading all three
        /// takes three native calls, not taken at the same instant.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsCameraActive", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool IsCameraActive();

        /// <summary>
        /// Parameterless and returning ErrorCode, like the cancel calls of the other modules, each
        /// of which has its own export.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_CameraCancelQueue", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode CameraCancelQueue();

        /// <summary>
        /// aEnabled selects on or off in a single export. aEvent is an IntPtr handle passed
        /// unchanged, so IntPtr.Zero reaches native code as a null handle.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_EnableUV", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode EnableUV(bool aBlocking, bool aEnabled, IntPtr aEvent);

        /// <summary>
        /// The warm-up time comes back through ref int aWarmupTime, in whatever unit the native
        /// side uses; CameraSettings goes by reference as input.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetUVWarmupTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode GetUVWarmupTime(ref CameraSettings aSettings, ref int aWarmupTime);

        /// <summary>
        /// Returns the time directly as int with no ErrorCode, unlike GetUVWarmupTime, which
        /// returns status and writes its value through a ref int.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetUVEnabledTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int GetUVEnabledTime();

        /// <summary>
        /// A single BOOL toggle that returns ErrorCode.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_EnableTwainScanners", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode EnableTwainScanners(bool aEnabled);

        // Modules/RF.cs, class RF
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFInitialise", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFInitialise(ref RFIDSettings aSettings, FullPage.LowLevel.BacDelegate aBacStringCallback, FullPage.LowLevel.DataDelegate aRFProgressCallback, bool aMRZDataRequiredFieldsOnly, bool aStartSuspended, IntPtr aParam);

        /// <summary>Takes the caller's FullPage.RFPasswordDelegate directly (no aParam, no sequence number), as RF.SetRFPasswordCallback passes it.</summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFSetRFPasswordCallback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFSetRFPasswordCallback(FullPage.RFPasswordDelegate aPasswordCallback);

        /// <summary>
        /// Typed as FullPage.CertificateDelegate, so the compiler checks the delegate type, unlike
        /// the MulticastDelegate parameters. As a registered callback, the delegate must stay
        /// referenced from managed code while native code can still call it.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFSetCertificateCallback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFSetCertificateCallback(FullPage.CertificateDelegate aCertCallback);

        /// <summary>
        /// Parameterless RF shutdown that returns ErrorCode.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFShutdown", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFShutdown();

        /// <summary>
        /// Like CameraCancelQueue and ImageProcessingCancelQueue, it takes no arguments and returns
        /// ErrorCode.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFCancelQueue", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFCancelQueue();

        /// <summary>
        /// A separate export from RFCancelQueue; both are parameterless, so neither can target a
        /// single pending request.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFAbort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFAbort();

        /// <summary>
        /// A BOOL query with no arguments, answered from native state.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsRFInitialised", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool IsRFInitialised();

        /// <summary>
        /// Paired by name with RFSuspend and RFResume.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsRFSuspended", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool IsRFSuspended();

        /// <summary>
        /// Unlike CameraResume, it takes no settings argument.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFResume", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFResume();

        /// <summary>
        /// Parameterless and returning ErrorCode.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFSuspend", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFSuspend();

        /// <summary>
        /// A snapshot of native state at the call, separate from IsRFInitialised and IsRFSuspended.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsRFActive", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool IsRFActive();

        /// <summary>
        /// Returns a plain int. The managed side does not check the aReaderIndex values passed to
        /// RFGetReaderInfo, RFOpen, RFWaitForOpen or RFWaitForRemoval against it.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFGetReaderCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int RFGetReaderCount();

        /// <summary>
        /// aReaderIndex precedes the standard tail of a typed DataDelegate, aParam, aSequenceNum
        /// and aEvent. With a typed delegate the compiler rejects a wrong callback type, which
        /// MulticastDelegate parameters elsewhere would accept.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFGetReaderInfo", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFGetReaderInfo(bool aBlocking, int aReaderIndex, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Passes RFProcessSettings by reference; its managed layout must match the native struct
        /// field for field, or native code reads shifted values.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFUpdateSettings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFUpdateSettings(ref RFProcessSettings aSettings);

        /// <summary>
        /// aBacString is a raw pointer rather than a string, so the caller allocates, encodes and
        /// frees it. RF.AntennaMode is marshalled as its underlying integer type. The EventDelegate
        /// callback comes with aParam and aEvent but no sequence number.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFOpen", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFOpen(bool aBlocking, IntPtr aBacString, RF.AntennaMode aAntennaMode, int aMaxAPDUAttempts, int aDefaultChipBaudRate, bool aSelectLDSApplication, FullPage.LowLevel.EventDelegate aChipOpenedCallback, IntPtr aParam, IntPtr aEvent, int aReaderIndex);

        /// <summary>
        /// Same as RFOpen with int aTimeoutMillisecs inserted before the callback, so the two lists
        /// diverge from that point. For example, aChipOpenedCallback is the eighth argument here
        /// and the seventh in RFOpen.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFWaitForOpen", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFWaitForOpen(bool aBlocking, IntPtr aBacString, RF.AntennaMode aAntennaMode, int aMaxAPDUAttempts, int aDefaultChipBaudRate, bool aSelectLDSApplication, int aTimeoutMillisecs, FullPage.LowLevel.EventDelegate aChipOpenedCallback, IntPtr aParam, IntPtr aEvent, int aReaderIndex);

        /// <summary>
        /// Takes aTimeoutMillisecs and aReaderIndex like RFWaitForOpen, but no access string, and
        /// aReaderIndex comes last.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFWaitForRemoval", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFWaitForRemoval(bool aBlocking, int aTimeoutMillisecs, FullPage.LowLevel.EventDelegate aChipRemovedCallback, IntPtr aParam, IntPtr aEvent, int aReaderIndex);

        /// <summary>
        /// Passes RF.RFItem by value as its underlying integer, followed by the standard callback
        /// tail.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFGetFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFGetFile(bool aBlocking, RF.RFItem aItem, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Same argument list as RFGetFile and RFDecodeDataGroup; only the export differs.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFValidateDataGroup", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFValidateDataGroup(bool aBlocking, RF.RFItem aItem, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Identical in shape to RFGetFile and RFValidateDataGroup.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFDecodeDataGroup", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFDecodeDataGroup(bool aBlocking, RF.RFItem aItem, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Takes no item argument, just aBlocking and the callback tail, a five-argument shape
        /// shared by several later RF calls.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFValidateSignature", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFValidateSignature(bool aBlocking, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Same five-argument shape as RFValidateSignature.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFValidateSignedAttributes", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFValidateSignedAttributes(bool aBlocking, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Five-argument shape with no ref output parameter; the only way back besides ErrorCode is
        /// the callback.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFGetAirBaudRate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFGetAirBaudRate(bool aBlocking, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Same shape as RFGetAirBaudRate.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFGetBACStatus", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFGetBACStatus(bool aBlocking, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Same five-argument callback shape.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFGetChipId", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFGetChipId(bool aBlocking, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Parameterless and returning ErrorCode, unlike the callback-based RF calls around it.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFResetPassport", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFResetPassport();

        /// <summary>aResponseLength: in, the size of aResponseBuffer; out, the number of bytes received.</summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFSendAPDU", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFSendAPDU(bool aBlocking, IntPtr aAPDU, int aAPDULength, IntPtr aResponseBuffer, ref int aResponseLength, IntPtr aEvent);

        /// <summary>
        /// Same five-argument callback shape as RFValidateSignature.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFCheckActiveAuthentication", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFCheckActiveAuthentication(bool aBlocking, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// aSequenceNum is passed through as given; the managed side neither generates nor checks
        /// it.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFValidateDocSignerCert", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFValidateDocSignerCert(bool aBlocking, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Same five-argument callback shape.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFGetChipApduTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFGetChipApduTime(bool aBlocking, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Same five-argument callback shape.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFGetChipBytesRead", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFGetChipBytesRead(bool aBlocking, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Same five-argument callback shape.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFGetChipAuthenticationStatus", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFGetChipAuthenticationStatus(bool aBlocking, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// Same five-argument callback shape as RFGetChipAuthenticationStatus.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFGetTerminalAuthenticationStatus", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFGetTerminalAuthenticationStatus(bool aBlocking, FullPage.LowLevel.DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, IntPtr aEvent);

        /// <summary>
        /// The parameter is MulticastDelegate, not a typed delegate as in RFSetCertificateCallback,
        /// so any delegate compiles. A mismatched signature only shows at run time, when native
        /// code calls it.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFSetSignRequestCallback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFSetSignRequestCallback(MulticastDelegate aSignRequestCallback);

        /// <summary>
        /// Takes an EventDelegate with aParam and aEvent but no sequence number, matching the
        /// RFOpen callback shape.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_RFPowerOff", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode RFPowerOff(bool aBlocking, FullPage.LowLevel.EventDelegate aEventCallback, IntPtr aParam, IntPtr aEvent);

        // Modules/RF.cs, class Signals
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SignalInitialise", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SignalInitialise(IntPtr aFileLocations, IntPtr aWavFileLocation);

        /// <summary>
        /// Parameterless shutdown for the signal calls.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SignalShutdown", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SignalShutdown();

        /// <summary>
        /// A BOOL query answered from native state.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsSignalInitialised", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool IsSignalInitialised();

        /// <summary>
        /// Here aEvent is a Signal value marshalled as its underlying integer, not an event handle
        /// like the IntPtr aEvent parameters elsewhere. SoundSettings and LedSettings go by
        /// reference.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SignalEvent", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SignalEvent(ref SoundSettings aSoundSettings, ref LedSettings aLedSettings, Signal aEvent);

        /// <summary>
        /// Takes just the Signal value, with no settings struct, unlike SignalEvent.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_LedEvent", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode LedEvent(Signal aEvent);

        /// <summary>
        /// Keeps ref SoundSettings from SignalEvent but drops LedSettings.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SoundEvent", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SoundEvent(ref SoundSettings aSoundSettings, Signal aEvent);

        /// <summary>
        /// Takes a single BOOL on/off argument.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_BGRSoundBuzzer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode BGRSoundBuzzer(bool aTurnOn);

        // Modules/Swipe.cs
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SwipeInitialise", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SwipeInitialise(ref Swipe.SwipeSettings aSwipeSettings, MulticastDelegate aDataCallback, MulticastDelegate aEventCallback, IntPtr aParam);

        /// <summary>
        /// Returns a plain int with no ErrorCode; listed under Swipe but takes no Swipe arguments.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetErrorCodeCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int GetErrorCodeCount();

        /// <summary>
        /// Same shape as GetErrorCodeCount.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_GetEventCodeCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int GetEventCodeCount();

        /// <summary>
        /// Parameterless shutdown that returns ErrorCode.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SwipeShutdown", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SwipeShutdown();

        /// <summary>
        /// A BOOL query answered from native state.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_IsSwipeInitialised", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool IsSwipeInitialised();

        /// <summary>
        /// Takes Swipe.SwipeSettings by reference, the same struct type SwipeInitialise takes, so
        /// its layout must match native in both calls.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SwipeUpdateSettings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SwipeUpdateSettings(ref Swipe.SwipeSettings aNewSettings);

        /// <summary>
        /// Passes Swipe.RTEProtocolDevice by value as its underlying integer type.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SwipeRTE_EnableDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SwipeRTE_EnableDevice(Swipe.RTEProtocolDevice aDevice);

        /// <summary>
        /// Mirror of SwipeRTE_EnableDevice, with the same single enum argument.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SwipeRTE_DisableDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SwipeRTE_DisableDevice(Swipe.RTEProtocolDevice aDevice);

        /// <summary>
        /// Both enums travel as their underlying integers; there is no result parameter, so only
        /// ErrorCode comes back here.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SwipeRTE_Inquire", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SwipeRTE_Inquire(Swipe.RTEProtocolDevice aDevice, Swipe.RTEProtocolTrackValue aTracks);

        /// <summary>
        /// Takes three enum arguments by value: device, then status, then operation. Swapping two
        /// with the same underlying type in the declaration would still marshal without error.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SwipeRTE_OperateLED", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SwipeRTE_OperateLED(Swipe.RTEProtocolDevice aDevice, Swipe.RTEProtocolLEDStatus aStatus, Swipe.RTEProtocolLEDOperation aOperation);

        /// <summary>
        /// aTime is uint, an unsigned 32-bit value, so a negative int cast to it arrives as a large
        /// number; for example, -1 becomes 4294967295.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SwipeRTE_OperateBuzzer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SwipeRTE_OperateBuzzer(Swipe.RTEProtocolBuzzerTone aTone, uint aTime);

        /// <summary>
        /// Passes the device enum by value and returns ErrorCode.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SwipeRTE_ResetDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SwipeRTE_ResetDevice(Swipe.RTEProtocolDevice aDevice);

        // Modules/UHF.cs
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_UHFInitialise", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode UHFInitialise(ref UHFSettings aUHFSettings);

        /// <summary>
        /// Parameterless UHF shutdown.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_UHFShutdown", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode UHFShutdown();

        /// <summary>
        /// Named UHFIsInitialised rather than IsUHFInitialised like the other modules; the
        /// EntryPoint fixes the export name, so the managed name can change independently.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_UHFIsInitialised", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool UHFIsInitialised();

        /// <summary>
        /// Uses the RF-style tail but adds a MulticastDelegate aEventCallback after aEvent and
        /// names the sequence parameter aSequenceNumber. Both callbacks need a managed reference
        /// kept while native code may call them.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_UHFGetEPC", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode UHFGetEPC(bool aBlocking, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNumber, IntPtr aEvent, MulticastDelegate aEventCallback);

        /// <summary>
        /// Adds IntPtr aUID and uint aUIDLength after the callbacks; the managed side does not
        /// check aUIDLength against the buffer aUID points to.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_UHFGetTagID", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode UHFGetTagID(bool aBlocking, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNumber, IntPtr aEvent, MulticastDelegate aEventCallback, IntPtr aUID, uint aUIDLength);

        /// <summary>
        /// aOffset and aByteCount are unsigned and come before the callbacks, with aUID and its
        /// length last. For example, reading 16 bytes from offset 4 passes 4 and 16 unchanged.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_UHFGetMemoryBankData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode UHFGetMemoryBankData(bool aBlocking, UHF.MemoryBank aMemoryBank, uint aOffset, uint aByteCount, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNumber, IntPtr aEvent, MulticastDelegate aEventCallback, IntPtr aUID, uint aUIDLength);

        /// <summary>
        /// Same six-argument shape as UHFGetEPC, with no UID.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_UHFGetTagsInField", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode UHFGetTagsInField(bool aBlocking, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNumber, IntPtr aEvent, MulticastDelegate aEventCallback);

        /// <summary>
        /// Places aUID and aUIDLength right after aBlocking rather than at the end, as in
        /// UHFGetTagID and UHFGetMemoryBankData; the order must follow the native export.
        /// </summary>
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_UHFGetMemoryFromMap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode UHFGetMemoryFromMap(bool aBlocking, IntPtr aUID, uint aUIDLength, MulticastDelegate aDataCallback, IntPtr aParam, int aSequenceNumber, IntPtr aEvent, MulticastDelegate aEventCallback);
    }
}
