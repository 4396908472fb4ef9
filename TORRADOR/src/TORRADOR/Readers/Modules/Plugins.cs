using System;
using System.Text;
using TORRADOR.Readers.Interop;
using TORRADOR.Readers.FullPage;
using System.Threading;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers.Modules
{
	/// <summary>
	/// Summary description for Plugins.
	/// </summary>
	public class Plugins
	{
		/// <summary>
		/// Loads a plugin decoder.
		/// 
		/// Loads a decoder from the DLL name provided, or if no path provided looks for a decoder with the DLL name provided in the current directory, reader\plugins, or system32.
		/// 
		/// NOTE: MSD id or path must be provided by parameters now!
		/// </summary>
		/// <param name="aFileName">DLL name.</param>
		/// <param name="aIniFileDir">Directory containing initialsation files.</param>
		/// <param name="aDecoderHandle">Upon success returns a handle to the loaded decoder version of the plugin.</param>
		/// <param name="aMSDPath">Path to folder on file system containing MSD file(s) that is loaded to BS2000.dll.</param>
		unsafe public static ErrorCode Load(string aFileName, string aIniFileDir, out System.IntPtr aDecoderHandle, string aMSDPath)
		{
			// aDecoderHandle is set to zero first so the out parameter is defined even if the
			// native load fails.
			ErrorCode retError;
			aDecoderHandle = System.IntPtr.Zero;

			// All three strings are pinned as ANSI copies and freed in finally, so the native
			// loader must copy any path it needs to keep.
			GCHandle hManagedFileName  = Marshaller.CreatePinnedAnsiString(aFileName);
			GCHandle hManagedIniFileDir = Marshaller.CreatePinnedAnsiString(aIniFileDir);
			GCHandle hManagedMSDPath = Marshaller.CreatePinnedAnsiString(aMSDPath);

			try
			{
				// On success the native side writes the decoder handle through ref. Pass that
				// handle to Unload when it is no longer needed.
				retError = LowLevelAPI.ImagePluginLoad(hManagedFileName.AddrOfPinnedObject(), hManagedIniFileDir.AddrOfPinnedObject(), ref aDecoderHandle, hManagedMSDPath.AddrOfPinnedObject());
			}
			finally
			{
				Marshaller.FreeGCHandles(hManagedFileName);
				Marshaller.FreeGCHandles(hManagedIniFileDir);
				Marshaller.FreeGCHandles(hManagedMSDPath);
			}

			return retError;
		}


		/// <summary>
		/// Unloads a plugin decoder.
		/// </summary>
		/// <param name="aDecoderHandle">Handle of plugin.</param>
		unsafe public static ErrorCode Unload(System.IntPtr aDecoderHandle)
		{
			// After this call the handle must not be passed to Decode or the other plugin calls.
			return LowLevelAPI.ImagePluginUnload(aDecoderHandle);
		}


		/// <summary>
		/// Determines whether a decoder can read.
		/// </summary>
		/// <param name="aBlocking">If TRUE, DetectDocument waits for image operation to complete.
		/// If FALSE, function returns as soon as operation is queued for execution.</param>
		/// <param name="aDecoderHandle">Handle of plugin.</param>
		/// <param name="aInputImage">In-bitmap <see cref="Microsoft.Interop.GdiPlus.Bitmap"/>.</param>
		/// <param name="aDocumentCodeline">Codeline detected, if required.</param>
		/// <param name="aImageId">Identifier of image: unique number for each image sent to plugin.</param>
		/// <param name="aDecoderInfoName">Name of image to be processed by decoder.</param>
		/// <param name="aDataCallback">Callback to pass loadable data messages to higher layers.</param>
		/// <param name="aParam">Pointer to application-provided data.</param>
		/// <param name="aSequenceNum">Sequence number.</param>
		/// <param name="aEvent">Event to be activated upon task completion.</param>
		/// <param name="aSkipCallback">Callback to pass information about why decoder has been skipped to high layers.</param>
		unsafe public static ErrorCode Decode(
			bool aBlocking,
			System.IntPtr aDecoderHandle,
			System.IntPtr aInputImage,
			string aDocumentCodeline,
			int aImageId,
			string aDecoderInfoName,
			TORRADOR.Readers.FullPage.LowLevel.DataDelegate aDataCallback,
			IntPtr aParam,
			int aSequenceNum,
			WaitHandle aEvent,
			TORRADOR.Readers.FullPage.LowLevel.SkipPluginDelegate aSkipCallback)
		{
			// The raw event handle is passed without a reference, so the WaitHandle must remain
			// undisposed until the decode signals.
			System.IntPtr Event = System.IntPtr.Zero;
			if (aEvent != null)
			{
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			//
			// Convert callbacks.
			//
			MulticastDelegate DataCallback = null;
			// Both callbacks may be null. A non-null one must stay referenced while a queued
			// decode can still call it.
			if (aDataCallback != null)
				DataCallback = aDataCallback;

			MulticastDelegate SkipCallback = null;
			if (aSkipCallback != null)
				SkipCallback = aSkipCallback;

			// These pinned strings are freed as soon as the native call returns, even when
			// aBlocking is false, so a queued decode must not depend on the pointers afterwards.
			GCHandle hManagedDecoderInfoName  = Marshaller.CreatePinnedAnsiString(aDecoderInfoName);
			GCHandle hManagedDocumentCodeline = Marshaller.CreatePinnedAnsiString(aDocumentCodeline);

			ErrorCode retError;

			try
			{
				retError = LowLevelAPI.ImagePluginDecode(
					aBlocking,
					aDecoderHandle,
					aInputImage,
					hManagedDocumentCodeline.AddrOfPinnedObject(),
					aImageId,
					hManagedDecoderInfoName.AddrOfPinnedObject(),
					DataCallback,
					aParam,
					aSequenceNum,
					Event,
					SkipCallback);
			}
			finally
			{
				Marshaller.FreeGCHandles(hManagedDecoderInfoName);
				Marshaller.FreeGCHandles(hManagedDocumentCodeline);
			}

			return retError;
			
		}

		/// <summary>
		/// Returns settings that will be sent to the plugin for a given detector/region combination.
		/// </summary>
		/// <param name="aDecoderHandle">Plugin handle.</param>
		/// <param name="aImageSettings">outparam: Image settings structure to be filled in by the function.</param>
		/// <param name="aIndex">Optional parameter to identify specific image of the decoders required images.</param>
		unsafe public static ErrorCode GetImageSettings(
			IntPtr aDecoderHandle,
			out ImageSettings aImageSettings,
			int aIndex)
		{
			// The structure is created here so the out parameter is always assigned, and the
			// native side fills it through ref.
			aImageSettings = new ImageSettings();

			return LowLevelAPI.ImagePluginGetImageSettings(
				aDecoderHandle,
				ref aImageSettings,
				aIndex);
		}

		/// <summary>
		/// Gets the names of the images the decoder requires.
		/// </summary>
		/// <param name="aDecoderHandle">Handle of plugin.</param>
		/// <param name="aDecoderInfoName">Name of image to be processed by decoder.</param>
		/// <param name="aImageNames">out: Returns the image names in a comma separated list.</param>
		unsafe public static ErrorCode GetRequiredImages(
			IntPtr aDecoderHandle,
			string aDecoderInfoName,
			out string aImageNames)
		{
			ErrorCode retError = ErrorCode.NO_ERROR_OCCURRED;

			// The native side writes at most 512 characters, the builder's capacity, into this
			// buffer; longer name lists cannot be returned.
			System.Text.StringBuilder imageNames = new System.Text.StringBuilder(512);

			GCHandle hManagedDecoderInfoName  = Marshaller.CreatePinnedAnsiString(aDecoderInfoName);

			try
			{
				retError = LowLevelAPI.ImagePluginGetRequiredImages(aDecoderHandle, hManagedDecoderInfoName.AddrOfPinnedObject(), imageNames, imageNames.Capacity);
			}
			finally
			{
				Marshaller.FreeGCHandles(hManagedDecoderInfoName);
			}

			// On failure the result is an empty string rather than null, so callers can split it
			// without a null check.
			if (retError != ErrorCode.NO_ERROR_OCCURRED)
				aImageNames = System.String.Empty;
			else
				aImageNames = imageNames.ToString();

			return retError;
		}

		/// <summary>
		/// Convert an Unmanaged Pointer (i.e. IntPtr) containing Plugin data into a Managed CPluginData Object
		/// </summary>
		public static TORRADOR.Readers.FullPage.PluginData PtrToPluginData(
			IntPtr aDataHandle,
			int aDataLength)
		{
			// Conversion is done in Marshaller; the pointer and length must come from the same
			// plugin data message.
			return TORRADOR.Readers.Interop.Marshaller.PtrToPluginData(aDataHandle, aDataLength);
		}
	}
}
