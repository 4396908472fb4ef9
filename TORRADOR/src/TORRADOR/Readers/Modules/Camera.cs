using System;
using TORRADOR.Readers.Interop;
using TORRADOR.Readers.FullPage;
using System.Threading;

namespace TORRADOR.Readers.Modules
{
	/// <summary>
	/// Provides access to camera settings and functionality.
	/// </summary>
	public class Camera
	{
		#region Enums and Constants

		/// <summary>
		/// Specifies the ambient light removal method (see CameraSettings).
		/// </summary>
		public enum AmbientRemovalMethod : int
		{
			MRAS_NO_AMBIENT_REMOVAL = 0,
			MRAS_BASIC_AMBIENT_REMOVAL = 1,
			MRAS_POSTGAIN_AMBIENT_REMOVAL = 2,
			MRAS_HARDWARE_AMBIENT_REMOVAL = 3,
			MRAS_HARDWARE_AMBIENT_REMOVAL_MEDIUM = 4,
			MRAS_HARDWARE_AMBIENT_REMOVAL_EXTREME = 5,
		}

		// illumination flags (MRAS_LIGHT_...):
		/// <summary>Bit-flag value for LightRed.</summary>
		public const int LIGHT_RED   = 0x1;
		/// <summary>Bit-flag value for LightGreen.</summary>
		public const int LIGHT_GREEN = 0x2;
		/// <summary>Bit-flag value for LightBlue.</summary>
		public const int LIGHT_BLUE  = 0x4;
		/// <summary>Bit-flag value for LightIRFULL.</summary>
		public const int LIGHT_IRFULL = 0x8;
		/// <summary>Bit-flag value for LightIRPART.</summary>
		public const int LIGHT_IRPART = 0x10;
		/// <summary>Bit-flag value for LightUV.</summary>
		public const int LIGHT_UV = 0x20;
		/// <summary>Bit-flag value for LightWHITE.</summary>
		public const int LIGHT_WHITE = 0x7; // LRGB
		/// <summary>Bit-flag value for LIGHT_IR.</summary>
		public const int LIGHT_IR = 0x18; // IRFULL | IRPART
		/// <summary>Bit-flag value for LightCoaxVis.</summary>
		public const int LIGHT_COAX_VIS = 0x80;
		/// <summary>Bit-flag value for LightCoaxIR.</summary>
		public const int LIGHT_COAX_IR = 0x40;

		// illumination flags (MRAS_LIGHT_BANK_...):
		/// <summary>Bit-flag value for LIGHT_BANK_LEFT.</summary>
		public const int LIGHT_BANK_LEFT  = 0x1;
		/// <summary>Bit-flag value for LIGHT_BANK_FRONT.</summary>
		public const int LIGHT_BANK_FRONT = 0x2;
		/// <summary>Bit-flag value for LIGHT_BANK_RIGHT.</summary>
		public const int LIGHT_BANK_RIGHT = 0x4;
		/// <summary>Bit-flag value for LIGHT_BANK_BACK.</summary>
		public const int LIGHT_BANK_BACK  = 0x8;
		/// <summary>Bit-flag value for LIGHT_BANK_ALL.</summary>
		public const int LIGHT_BANK_ALL   = 0xf;

		#endregion


		/// <summary>
		/// Initialises the camera module.
		/// Must be called before any of the following routines.
		/// The camera module must be shut down using Shutdown when it is no longer required.
		/// </summary>
		/// <param name="aSettings">Camera settings that will be used when performing operations that require illumination.</param>
		/// <param name="aReaderDir">Path to reader. Expected to be NULL.</param>
		/// <param name="aStartSuspended">If TRUE, the camera module will initialise to a suspended state.
		/// Resume must be called before calling any camera functions that require illumination.
		/// If FALSE, the camera module starts normally and can be used immediately.</param>
		/// <returns>Error-code.</returns>
		public static ErrorCode Initialise(
			ref CameraSettings aSettings,
			string aReaderDir,
			bool aStartSuspended)
		{
			// The native initialise call takes its start-suspended flag as a byte, so the bool is
			// mapped to 0 or 1 here rather than passed directly.
			byte startSuspended = 0;
			if (aStartSuspended)
				startSuspended = 1;

			// If aStartSuspended is true, Resume must succeed before any illuminated operation is
			// issued; the settings passed here become the reference that Resume compares against.
			return LowLevelAPI.CameraInitialise(
				ref aSettings,
				aReaderDir,
				startSuspended);
		}

		/// <summary>
		/// Shuts down the camera module. Can be called whether the camera module is actively scanning or not.
		/// </summary>
		/// <returns>Error-code.</returns>
		public static ErrorCode Shutdown()
		{
			// This wraps the native shutdown directly and keeps no managed state, so IsInitialised
			// reflects only what the native side reports afterwards.
			return LowLevelAPI.CameraShutdown();
		}

		/// <summary>
		/// Prepares the camera system for use. Call this in a timely fashion after a Suspend.
		/// </summary>
		/// <param name="aSettings">Camera settings.
		/// Any settings differing from those that were passed to Initialise or the last Resume will cause an error to be returned.</param>
		/// <returns>Error-code.</returns>
		public static ErrorCode Resume(ref CameraSettings aSettings)
		{
			// aSettings must match what was passed to Initialise or the previous Resume; a
			// differing structure makes the native side return an error rather than apply the new
			// values.
			return LowLevelAPI.CameraResume(ref aSettings);
		}

		/// <summary>
		/// Call this in a timely fashion prior to Windows going into sleep mode to enable the PC to properly suspend USB devices.
		/// See SetSystemPowerState() documentation for more information.
		/// </summary>
		/// <returns>Error-code.</returns>
		public static ErrorCode Suspend()
		{
			// Call this before the system sleeps and pair it with Resume afterwards; IsSuspended
			// reports the resulting state.
			return LowLevelAPI.CameraSuspend();
		}

		/// <summary>
		/// Switches the illumination off through the native layer with no error code, so a failure
		/// here is not visible to the caller.
		/// </summary>
		public static void TurnOffIllum()
		{
			LowLevelAPI.TurnOffIllum();
		}

		/// <summary>
		/// Detect document type, image dimensions and position in camera, offset from last calibration correction.
		/// </summary>
		/// <param name="aBlocking">If TRUE, DetectDocument waits for camera operation to complete.
		/// If FALSE, function returns as soon as operation is queued for execution.</param>
		/// <param name="aUseUV">True if UV illumination is required; otherwise, False.</param>
		/// <param name="aQA">True enables software QA; otherwise, False.
		/// If hardware QA sensor is available it is used instead of software QA.</param>
		/// <param name="aDocPosition">The found position of the document. May be NULL.</param>
		/// <param name="aCamSettings">Structure for camera setup.</param>
		/// <param name="aOCRUserSettings">Image processing instructions.</param>
		/// <param name="aDocDetectSettings">Document detection settings, part of DutySettings.</param>
		/// <param name="aDocFoundCallback">Callback to pass document found messages to higher layers.</param>
		/// <param name="aDocRemovedCallback">Callback to pass document removed messages to higher layers.</param>
		/// <param name="aValidateDocPosCallback">Callback to pass validation of doc position messages to higher layers.</param>
		/// <param name="aParam">Pointer to application provided data.</param>
		/// <param name="aEvent">Event to be activated upon task completion.</param>
		/// <param name="aDocPosSettings">Document position settings, part of DutySettings.
		/// May be NULL.</param>
		/// <param name="aImgSettings">Image detection settings. May be NULL.</param>
		/// <param name="aFlashIllum">Set True to advise flashing of illumon to alert users of the need to remove their document.</param>
		public unsafe static ErrorCode DetectDocument(
			bool aBlocking,
			bool aUseUV,
			bool aQA,

			ref Box aDocPosition,
			ref CameraSettings aCamSettings,
			ref OCRUserSettings aOCRUserSettings,
			ref DocDetectSettings aDocDetectSettings,
			TORRADOR.Readers.FullPage.LowLevel.EventDelegate aDocFoundCallback,
			TORRADOR.Readers.FullPage.LowLevel.EventDelegate aDocRemovedCallback,
			TORRADOR.Readers.FullPage.LowLevel.ValidateDocPositionDelegate aValidateDocPosCallback,
			IntPtr aParam,
			WaitHandle aEvent,
			ref DocPositionSettings aDocPosSettings,
			ref ImgSettings aImgSettings,
			int aFlashIllum)
		{
			//
			// Convert delegates.
			//

			MulticastDelegate DocFoundCallback = null;
			// A null delegate stays null and reaches the native side as a null function pointer,
			// which leaves that notification unregistered. Widening to MulticastDelegate lets one
			// native signature take any of the delegate types.
			if (aDocFoundCallback != null)
				DocFoundCallback = aDocFoundCallback;

			// If the native side keeps a callback after this call returns, as it may when
			// aBlocking is false, the caller must hold a reference to the delegate until the
			// operation completes, or the garbage collector may collect it while native code can
			// still invoke it.
			MulticastDelegate DocRemovedCallback = null;
			if (aDocRemovedCallback != null)
				DocRemovedCallback = aDocRemovedCallback;

			MulticastDelegate ValidateDocPosCallback = null;
			if (aValidateDocPosCallback != null)
				ValidateDocPosCallback = aValidateDocPosCallback;

			//
			// Convert handle.
			//
			System.IntPtr Event = System.IntPtr.Zero;
			// Without an event, IntPtr.Zero is passed, so completion can only be seen through the
			// blocking return or the callbacks.
			if (aEvent != null)
			{
				// DangerousGetHandle returns the raw OS handle without adding a reference, so the
				// WaitHandle must not be disposed while a queued operation may still signal it.
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			// Every ref structure is passed by reference, so the native side can write results
			// such as the found position back into the caller's variables.
			return LowLevelAPI.CameraDetectDocument(
				aBlocking,
				aUseUV,
				aQA,

				ref aDocPosition,
				ref aCamSettings,
				ref aOCRUserSettings,
				ref aDocDetectSettings,
				DocFoundCallback,
				DocRemovedCallback,
				ValidateDocPosCallback,
				aParam,
				Event,
				ref aDocPosSettings,
				ref aImgSettings,
				aFlashIllum
			);
		}

		/// <summary>
		/// Detect document type, image dimensions and position in camera, offset from last calibration correction, without triggering callback.
		/// This function is intented to be called repeatedly until a document is detected.
		/// This can be followed by a call to CameraDetectDocument when a document is found.
		/// </summary>
		/// <param name="aUseUV">True if UV illumination is required; otherwise, False.</param>
		/// <param name="aQA">True enables software QA; otherwise, False.
		/// If hardware QA sensor is available it is used instead of software QA.</param>
		/// <param name="aDocPosition">The found position of the document. May be NULL.</param>
		/// <param name="aDocFound">True if a document is found; otherwise, False.</param>
		/// <param name="aCamSettings">Structure for camera setup.</param>
		/// <param name="aOCRUserSettings">Image processing instructions.</param>
		/// <param name="aDocDetectSettings">Document detection settings, part of DutySettings.</param>
		/// <param name="aBlocking">If TRUE, DetectDocument waits for camera operation to complete.
		/// If FALSE, function returns as soon as operation is queued for execution.</param>
		/// <param name="aEvent">Event to be activated upon task completion.</param>
		/// <param name="aDocPosSettings">Document position settings, part of DutySettings.
		/// May be NULL.</param>
		/// <param name="aImgSettings">Image detection settings. May be NULL.</param>
		public unsafe static ErrorCode LocateDocument(
			bool aUseUV,
			bool aQA,
			ref Box aDocPosition,
			ref bool aDocFound,

			ref CameraSettings aCamSettings,
			ref OCRUserSettings aOCRUserSettings,
			ref DocDetectSettings aDocDetectSettings,
			bool aBlocking,
			WaitHandle aEvent,
			ref DocPositionSettings aDocPosSettings,
			ref ImgSettings aImgSettings)
			
		{
			// A null event is sent as IntPtr.Zero; otherwise the raw handle is used, and the
			// WaitHandle must stay undisposed until the operation signals it.
			System.IntPtr Event = System.IntPtr.Zero;
			if (aEvent != null)
			{
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			// aDocFound and aDocPosition are written back through ref. No callbacks are passed
			// here, so this is the polling form to repeat until a document is found.
			return LowLevelAPI.LocateDocument(aUseUV, aQA, ref aDocPosition, ref aDocFound, ref aCamSettings, ref aOCRUserSettings, ref aDocDetectSettings, aBlocking, Event, ref aDocPosSettings, ref aImgSettings);
		}


		/// <summary>
		/// Detect document type, image dimensions and position in camera, offset from last calibration correction.
		/// Document/card can be presented either way up.
		/// </summary>
		/// <param name="aBlocking">If TRUE, DetectDocument waits for camera operation to complete.
		/// If FALSE, function returns as soon as operation is queued for execution.</param>
		/// <param name="aUseUV">True if UV illumination is required; otherwise, False.</param>
		/// <param name="aQA">True enables software QA; otherwise, False.
		/// If hardware QA sensor is available it is used instead of software QA.</param>
		/// <param name="aDocPosition">The found position of the document. May be NULL.</param>
		/// <param name="aDocPositionSide2">The found position of the document on side 2. May be NULL.</param>
		/// <param name="aCamSettings">Structure for camera setup.</param>
		/// <param name="aOCRUserSettings">Image processing instructions.</param>
		/// <param name="aDocDetectSettings">Document detection settings, part of DutySettings.</param>
		/// <param name="aDocFoundCallback">Callback to pass document found messages to higher layers.</param>
		/// <param name="aDocRemovedCallback">Callback to pass document removed messages to higher layers.</param>
		/// <param name="aValidateDocPosCallback">Callback to pass validation of doc position messages to higher layers.</param>
		/// <param name="aParam">Pointer to application provided data.</param>
		/// <param name="aEvent">Event to be activated upon task completion.</param>
		/// <param name="aDocPosSettings">Document position settings, part of DutySettings.
		/// May be NULL.</param>
		/// <param name="aDocPosSettingsSide2">Document position settings for side 2. May be NULL.</param>
		/// <param name="aImgSettings">Image detection settings. May be NULL.</param>
		/// <param name="aFlashIllum">Set True to advise flashing of illumon to alert users of the need to remove their document.</param>
		public unsafe static ErrorCode DetectDocumentTwoSided(
			bool aBlocking,
			bool aUseUV,
			bool aQA,

			ref Box aDocPosition,
			ref Box aDocPositionSide2,
			ref CameraSettings aCamSettings,
			ref OCRUserSettings aOCRUserSettings,
			ref DocDetectSettings aDocDetectSettings,
			TORRADOR.Readers.FullPage.LowLevel.EventDelegate aDocFoundCallback,
			TORRADOR.Readers.FullPage.LowLevel.EventDelegate aDocRemovedCallback,
			TORRADOR.Readers.FullPage.LowLevel.ValidateDocPositionDelegate aValidateDocPosCallback,
			IntPtr aParam,
			WaitHandle aEvent,
			ref DocPositionSettings aDocPosSettings,
			ref DocPositionSettings aDocPosSettingsSide2,
			ref ImgSettings aImgSettings,
			int aFlashIllum)
		{
			//
			// Convert delegates.
			//

			MulticastDelegate DocFoundCallback = null;
			// A null callback is passed on as null, leaving that notification unregistered;
			// non-null delegates must be kept alive by the caller for as long as the native side
			// may call them.
			if (aDocFoundCallback != null)
				DocFoundCallback = aDocFoundCallback;

			MulticastDelegate DocRemovedCallback = null;
			if (aDocRemovedCallback != null)
				DocRemovedCallback = aDocRemovedCallback;

			MulticastDelegate ValidateDocPosCallback = null;
			if (aValidateDocPosCallback != null)
				ValidateDocPosCallback = aValidateDocPosCallback;

			//
			// Convert handle.
			//
			System.IntPtr Event = System.IntPtr.Zero;
			// The raw handle carries no reference count; disposing the WaitHandle before a queued
			// two-sided detection finishes leaves the native side holding a closed handle.
			if (aEvent != null)
			{
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			// Both side positions and both position-settings structures are passed by reference,
			// so results for side 1 and side 2 come back in separate Box values.
			return LowLevelAPI.CameraDetectDocumentTwoSided(
				aBlocking,
				aUseUV,
				aQA,

				ref aDocPosition,
				ref aDocPositionSide2,
				ref aCamSettings,
				ref aOCRUserSettings,
				ref aDocDetectSettings,
				DocFoundCallback,
				DocRemovedCallback,
				ValidateDocPosCallback,
				aParam,
				Event,
				ref aDocPosSettings,
				ref aDocPosSettingsSide2,
				ref aImgSettings,
				aFlashIllum
			);
		}

		/// <summary>
		/// Detect document type, image dimensions and position in camera.
		/// </summary>
		/// <param name="aUseUV">True if UV illumination is required; otherwise, False.</param>
		/// <param name="aQA">True enables software QA; otherwise, False.
		/// If hardware QA sensor is available it is used instead of software QA.</param>
		/// <param name="aDocPosition">The found position of the document. May be NULL.</param>
		/// <param name="aDocPositionSide2">The found position of the document on side 2. May be NULL.</param>
		/// <param name="aDocFound">True if a document is found; otherwise, False.</param>
		/// <param name="aCamSettings">Camera settings.</param>
		/// <param name="aOCRUserSettings">Image processing instructions.</param>
		/// <param name="aDocDetectSettings">Document detection settings, part of DutySettings.</param>
		/// <param name="aBlocking">If TRUE, DetectDocument waits for camera operation to complete.
		/// If FALSE, function returns as soon as operation is queued for execution.</param>
		/// <param name="aEvent">Event to be activated upon task completion.</param>
		/// <param name="aDocPosSettings">Document position settings, part of DutySettings.
		/// May be NULL.</param>
		/// <param name="aDocPosSettingsSide2">Document position settings for side 2. May be NULL.</param>
		/// <param name="aImgSettings">Image settings. May be NULL.</param>
		public unsafe static ErrorCode LocateDocumentTwoSided(
			bool aUseUV,
			bool aQA,

			ref Box aDocPosition,
			ref Box aDocPositionSide2,
			ref bool aDocFound,

			ref CameraSettings aCamSettings,
			ref OCRUserSettings aOCRUserSettings,
			ref DocDetectSettings aDocDetectSettings,
			bool aBlocking,
			WaitHandle aEvent,
			ref DocPositionSettings aDocPosSettings,
			ref DocPositionSettings aDocPosSettingsSide2,
			ref ImgSettings aImgSettings)
		{
			// The event is optional; IntPtr.Zero is passed when none is given.
			System.IntPtr Event = System.IntPtr.Zero;
			if (aEvent != null)
			{
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			// This is the two-sided polling form: it takes no callbacks and reports through
			// aDocFound and the two position boxes.
			return LowLevelAPI.LocateDocumentTwoSided(aUseUV, aQA, ref aDocPosition, ref aDocPositionSide2, ref aDocFound, ref aCamSettings, ref aOCRUserSettings, ref aDocDetectSettings, aBlocking, Event, ref aDocPosSettings, ref aDocPosSettingsSide2, ref aImgSettings);
		}

		/// <summary>
		/// Captures an image.
		/// </summary>
		/// <param name="aBlocking">If TRUE, DetectDocument waits for camera operation to complete.
		/// If FALSE, function returns as soon as operation is queued for execution.</param>
		/// <param name="aLight">LIGHT_RED, LIGHT_GREEN, LIGHT_BLUE, LIGHT_IRFULL, LIGHT_IRPART, LIGHT_UV, 
		/// LIGHT_WHITE, LIGHT_IR, LIGHT_COAX_VIS, or LIGHT_COAX_IR.</param>
		/// <param name="aLightingBanks">LIGHT_BANK_LEFT, LIGHT_BANK_FRONT, LIGHT_BANK_RIGHT, LIGHT_BANK_BACK, or LIGHT_BANK_ALL.</param>
		/// <param name="aBrightnessSettings">Brightness settings.</param>
		/// <param name="aCamSettings">Camera settings.</param>
		/// <param name="aDataCallback">Callback to pass loadable data messages to higher layers.</param>
		/// <param name="aParam">Pointer to application provided data.</param>
		/// <param name="aSequenceNum">Sequence number.</param>
		/// <param name="aEvent">Event to be activated upon task completion.</param>
		public unsafe static ErrorCode TakeSnapshot(
			bool aBlocking,
			int aLight,
			int aLightingBanks,

			ref BrightnessSettings aBrightnessSettings,
			ref CameraSettings aCamSettings,
			TORRADOR.Readers.FullPage.LowLevel.DataDelegate aDataCallback,
			IntPtr aParam,
			int aSequenceNum,
			WaitHandle aEvent)
		{
			// Without an event, a non-blocking snapshot gives no completion signal except through
			// the data callback.
			IntPtr Event = IntPtr.Zero;
			if (aEvent != null)
			{
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			// The data callback is how the captured image reaches the caller, so with a null
			// callback and aBlocking false the image has no delivery path in this wrapper.
			MulticastDelegate DataCallback = null;
			if (aDataCallback != null)
				DataCallback = aDataCallback;

			// aLight and aLightingBanks are bit masks built from the constants above. For example
			// LIGHT_WHITE is 0x1 | 0x2 | 0x4 = 0x7, LIGHT_IR is 0x8 | 0x10 = 0x18, and
			// LIGHT_BANK_ALL is 0x1 | 0x2 | 0x4 | 0x8 = 0xf. The two masks share bit values, so a
			// constant from one group must not be passed in the other argument.
			return LowLevelAPI.CameraTakeSnapshot(
				aBlocking,
				aLight,
				aLightingBanks,
				ref aBrightnessSettings,
				ref aCamSettings,
				DataCallback,
				aParam,
				aSequenceNum,
				Event);
		}


		/// <summary>
		/// Used to determine whether the camera module has been initialised or not.
		/// </summary>
		/// <returns>whether the camera module has been initialised.</returns>
		public unsafe static bool IsInitialised()
		{
			// The state comes entirely from the native side; this class holds no flag of its own.
			return LowLevelAPI.IsCameraInitialised();
		}

		/// <summary>
		/// Determines whether the camera module is suspended or not.
		/// </summary>
		/// <returns>Whether the camera module is suspended.</returns>
		public unsafe static bool IsSuspended()
		{
			return LowLevelAPI.IsCameraSuspended();
		}

		/// <summary>
		/// Determines whether the camera module is actively performing an operation or not.
		/// </summary>
		/// <returns>Whether the camera module is actively performing an operation.</returns>
		public unsafe static bool IsActive()
		{
			return LowLevelAPI.IsCameraActive();
		}

		/// <summary>
		/// Clears pending camera tasks.
		/// </summary>
		/// <returns>Error-code.</returns>
		public unsafe static ErrorCode CancelQueue()
		{
			// Only pending camera tasks are cleared; the image-processing queue has its own
			// CancelQueue in Imaging.
			return LowLevelAPI.CameraCancelQueue();
		}

		/// <summary>
		/// Turn on/off UV illumination.
		/// </summary>
		/// <param name="aBlocking">If TRUE, function returns when action is completed.
		/// If FALSE, functions returns as soon as the command has been queued.</param>
		/// <param name="aEnabled">Set to True to turn on UV illumination; otherwise, False.</param>
		/// <param name="aEvent">Reader.Event handle.</param>
		/// <returns>Error-code.</returns>
		public unsafe static ErrorCode EnableUV(
			bool aBlocking,
			bool aEnabled,
			WaitHandle aEvent)
		{
			// A null event becomes IntPtr.Zero, which is the only way to request no completion
			// signal.
			IntPtr Event = IntPtr.Zero;
			if (aEvent != null)
			{
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			// With aBlocking false the lamp state may not have changed yet when this returns; wait
			// on the event if timing matters.
			return LowLevelAPI.EnableUV(aBlocking, aEnabled, Event);
		}

		/// <summary>
		/// aWarmupTime is written back through ref; its value depends on the settings passed in.
		/// </summary>
		public unsafe static ErrorCode GetUVWarmupTime(ref CameraSettings aSettings, ref int aWarmupTime)
		{
			return LowLevelAPI.GetUVWarmupTime(ref aSettings, ref aWarmupTime);
		}

		/// <summary>
		/// The value comes straight from the native call with no error code, so a failure cannot be
		/// told apart from a genuine result.
		/// </summary>
		public static int GetUVEnabledTime()
		{
			return LowLevelAPI.GetUVEnabledTime();
		}

		/// <summary>
		/// The enabled state is applied in native code; the wrapper adds no checks of its own.
		/// </summary>
		public unsafe static ErrorCode EnableTwainScanners(bool aEnabled)
		{
			return LowLevelAPI.EnableTwainScanners(aEnabled);
		}
	}
}
