using System;
using TORRADOR.Readers.Interop;
using TORRADOR.Readers.FullPage;
using System.Threading;
using System.Runtime.InteropServices;

    namespace TORRADOR.Readers.Modules
{
	/// <summary>
	/// Summary description for Imaging.
	/// </summary>
	public class Imaging
	{
		#region Constants

		// Post processing flags
		/// <summary>
		/// Post-processing flag. Use no post-processing.
		/// </summary>
		public const int PP_NONE							= 0x0;                                 

        
		/// <summary>
		/// Post-processing flag. Demosaic the image.
		/// </summary>
		public const int PP_DEMOSAIC					= 0x1;

		/// <summary>
		/// Post-processing flag. Normalise the image.
		/// </summary>
		public const int PP_NORMALISE					= 0x2;

		/// <summary>
		/// Post-processing flag. Make the image smaller.
		/// </summary>
		public const int PP_SMALL						= 0x4;

		/// <summary>
		/// Post-processing flag. Crop the image.
		/// </summary>
		public const int PP_CROP						= 0x8;

		/// <summary>
		/// Post-processing flag. Rotate the image.
		/// </summary>
		public const int PP_ROTATE						= 0x10;
	
		/// <summary>
		/// Post-processing flag. Debarrel the image.
		/// </summary>
		public const int PP_DEBARREL					= 0x20;

		/// <summary>
		/// Post-processing flag. Re-orient the image.
		/// </summary>
		public const int PP_RELOCATEDOCUMENT				= 0x40;

        /// <summary>
        /// Post-processing flag. Aggressive Sharpen the image.
        /// </summary>
        public const int PP_SHARPEN = 0x80;

        /// <summary>
        /// Post-processing flag. Greyscale the image and ensure it is in keeping with the VIS light settings.
        /// </summary>
        public const int PP_FULLGREY = 0x100;

        /// <summary>
        /// Image Disposer's image processing flag, applies a selectable gamma table.
        /// </summary>
        public const int PP_GAMMA = 0x200;

        /// <summary>
        /// Image Disposer's image processing flag, applies custom contrast stretching to image.
        /// </summary>
        public const int PP_CONTRAST = 0x400;

        /// <summary>
        /// Image Disposer's image processing flag, applies a colour correction matrix.
        /// </summary>
        public const int PP_COLOURHUE = 0x800;

        /// <summary>
        /// Image Disposer's image processing flag, applies edge enhancement to highligh relief pattern.
        /// </summary>
        public const int PP_EDGE_ENHANCE = 0x1000;

        /// <summary>
        /// Image Disposer's image processing flag, applies normalisation only to produce a colour stream.
        /// </summary>
        public const int PP_TRUE_COLOUR = 0x2000;

        /// <summary>
        /// Image processing flag for polymer note detection, to split note into two for two scanner support.
        /// </summary>
        public const int PP_SPLIT = (1 << 14);

		#endregion


		/// <summary>
		/// Convert an Unmanaged image to a Managed Image
		/// </summary>
		unsafe public static System.Drawing.Bitmap PtrToBitmap(System.IntPtr aPtr)
		{
			// The native pointer refers to a structure laid out like BitmapUnmanaged. Its fields
			// are copied into a GdiPlus interop Bitmap so that ToManagedBitmap can wrap the same
			// native image.
			BitmapUnmanaged bmp = (BitmapUnmanaged)Marshal.PtrToStructure(aPtr, typeof(BitmapUnmanaged));
			Microsoft.Interop.GdiPlus.Bitmap bmp2 = new Microsoft.Interop.GdiPlus.Bitmap();

			// vTable is held as a raw value in the unmanaged layout and must be wrapped back into
			// an IntPtr for the interop type.
			bmp2.vTable      = new IntPtr(bmp.vTable);
			bmp2.nativeImage = bmp.nativeImage;
			bmp2.loadStatus  = bmp.loadStatus;
			bmp2.lastResult  = bmp.lastResult;
			// Type.GetType("Mono.Runtime") is non-null only when running on Mono. There the image
			// handle is taken as the pointer itself rather than the nativeImage field read from
			// the structure.
			if (System.Type.GetType("Mono.Runtime") != null)
			{
				bmp2.nativeImage = aPtr;
			}

			return Microsoft.Interop.GdiPlus.API.ToManagedBitmap(bmp2);
		}


		/// <summary>
		/// Initialises the image-processing module of the Reader SDK.
		/// </summary>
		/// <param name="aCamSettings">Camera settings to update.</param>
		/// <param name="aReaderDir">Path of executable to initialise Reader SDK for.
        /// For example, initialise for __MRAS_TOOLS_DIR___\rwdoctest.exe</param>
		/// <param name="aDirtDetectSettings">structure for dirt detection setup.</param>
		/// <param name="aImgSettings">image detection settings.</param>
		unsafe public static ErrorCode Initialise(
			ref CameraSettings aCamSettings,
			string aReaderDir,
			ref DirtDetectSet aDirtDetectSettings,
			ref ImgSettings aImgSettings)
		{
			// A null directory is sent as a null pointer rather than as a pinned empty string, so
			// the native side can tell the two cases apart.
			if (aReaderDir == null)
			{
				return LowLevelAPI.ImageProcessingInitialise(
					ref aCamSettings,
					System.IntPtr.Zero,
					ref aDirtDetectSettings,
					ref aImgSettings);
			}
			else
			{
				// The string is pinned only for the duration of the call and released in the
				// finally block, so native code must not keep this pointer after returning.
				GCHandle hManagedReaderDir = Marshaller.CreatePinnedAnsiString(aReaderDir);

				try
				{
					return LowLevelAPI.ImageProcessingInitialise(
						ref aCamSettings,
						hManagedReaderDir.AddrOfPinnedObject(),
						ref aDirtDetectSettings,
						ref aImgSettings);
				}
				finally
				{
					Marshaller.FreeGCHandles(hManagedReaderDir);
				}
			}
		}
		
		/// <summary>
		/// Shuts down the Image module of the Reader SDK.
		/// Call this function when the Image module is no longer required.
		/// </summary>
		/// <returns>Error-code.</returns>
		unsafe public static ErrorCode Shutdown()
		{
			// This shuts down only the image-processing module; the camera module has its own
			// Shutdown.
			return LowLevelAPI.ImageProcessingShutdown();
		}
		

		/// <summary>
		/// Determines whether the Image component of Reader SDK has been initialised or not.
		/// </summary>
		/// <returns>bIsInitialised: Boolean True if the component is initialised, False otherwise.</returns>
		unsafe public static bool IsInitialised()
		{
			return LowLevelAPI.IsImageProcessingInitialised();
		}

		/// <summary>
		/// Determines if the Image component of Reader SDK is performing an operation or not.
		/// </summary>
		/// <returns>Boolean True if the component is active, False otherwise.</returns>
		unsafe public static bool IsActive()
		{
			return LowLevelAPI.IsImageProcessingActive();
		}

		/// <summary>
		/// Clears pending image-processing tasks.
		/// </summary>
		/// <returns>Error-code.</returns>
		unsafe public static ErrorCode CancelQueue()
		{
			// Only image-processing tasks are cleared; queued camera tasks are unaffected.
			return LowLevelAPI.ImageProcessingCancelQueue();
		}

		/// <summary>
		/// Crops an image or performs two-sided analysis on two cropped images to the codeline region. The cropped image is given 25 more rows
		/// than the codeline location. One quarter of these extra rows are placed above the codeline, and three quarters are placed below the
		/// codeline on the cropped image, to account for upside down codelines.
		/// </summary>
		/// <param name="aInputImage">Displayable format bitmap must be initialised prior to call, should contain the full raw image to be cropped.</param>
		/// <param name="aOutputImage">Displayable format bitmap to be initialised and have the cropped image saved into it.</param>
		unsafe public static ErrorCode CropToCodeline(
			System.IntPtr aInputImage,
			ref System.IntPtr aOutputImage)
		{
			// aOutputImage is written back with a native bitmap pointer; how it is freed is
			// decided by the native side, not by this wrapper.
			return LowLevelAPI.ImageCropToCodeline(aInputImage, ref aOutputImage);
		}

		/// <summary>
		/// Crops an image or performs two-sided analysis on two cropped images to the codeline region with extended settings. The cropped image is 
		/// given 25 more rows than the codeline location. One quarter of these extra rows are placed above the codeline, and three quarters are 
		/// placed below the codeline on the cropped image, to account for upside down codelines. Use this function to determine the codeline 
		/// location on documents with multiple possible positions.
		/// </summary>
		/// <param name="aInputImage">Displayable format bitmap must be initialised prior to call, should contain the full raw image to be cropped.</param>
		/// <param name="aOutputImage">Displayable format bitmap to be initialised and have the cropped image saved into it.</param>
		/// <param name="aCodelineLocation">The position of the codeline relative to the detected origin of the document.</param>
		unsafe public static ErrorCode CropToCodelineEx(
			System.IntPtr aInputImage,
			ref System.IntPtr aOutputImage,
			ref Box aCodelineLocation)
		{
			// aCodelineLocation is passed by reference so the native side can use it and write it
			// back for documents whose codeline position varies.
			return LowLevelAPI.ImageCropToCodelineEx(aInputImage, ref aOutputImage, ref aCodelineLocation);
		}

		/// <summary>
		/// Crops a photo from an image, based on a given PhotoSettings structure. The photo cropped maintains the aspect ratio of the given ID-1
		/// size photo.
		/// </summary>
		/// <param name="aInputImage">Displayable format bitmap must be initialised prior to call, should contain the full raw image to be cropped.</param>
		/// <param name="aOutputImage">Displayable format bitmap to be initialised and have the cropped image saved into it.</param>
		/// <param name="aSettings">Details of location and size of photo.</param>
		unsafe public static ErrorCode CropToPhoto(
			System.IntPtr aInputImage,
			ref System.IntPtr aOutputImage,
			ref PhotoSettings aSettings)
		{
			// Photo location and size come from aSettings; the wrapper adds no validation.
			return LowLevelAPI.ImageCropToPhoto(aInputImage, ref aOutputImage, ref aSettings);
		}


		/// <summary>
		/// Crops a face from an image, based on assumptions as to where a face will appear. Applies the correct number of 90 degree rotations
		/// until the head is orientated upright.
		/// </summary>
		/// <param name="aInputImage">Displayable format bitmap must be initialised prior to call, should contain the full raw image to be cropped.</param>
		/// <param name="aOutputImage">Displayable format bitmap to be initialised and have the cropped image saved into it.</param>
		/// <param name="aTryAllRotationsNeeded">Try all four positions for the head (up, down, left and right).</param>
		/// <param name="aRotationsNeeded">Specifies the number of rotations needed to put the cropped head in the correct position.</param>
		/// <param name="aRotationFound">Specifies the number of rotations needed to correct the orientation of the image.</param>
		/// <param name="aFaceLocation">Location of detected head relative to the image.</param>
		/// <param name="aCropLocation">Location of cropped head, relative to the image, with rotations taken into account.</param>
		/// <param name="aFaceLocationRotated">Location of detected head, relative to the image, with rotations taken into account.</param>
		/// <param name="aCropLocationRotated">Location of cropped head, relative to the image, with rotations taken into account.</param>
		/// <param name="aCropToPhoto">Inform image disposer to crop the face image using the aspect ratio of the master image identification document.</param>
		/// <param name="aScaleFactor">Scale factor in millipercent of cropped face. Default is 25,000 millipercent.</param>
		/// <param name="aEyeCount">Number of eyes found while face location.</param>
		unsafe public static ErrorCode CropToFace(
			System.IntPtr aInputImage,
			ref System.IntPtr aOutputImage,
			bool aTryAllRotationsNeeded,
			int aRotationsNeeded,
			ref int aRotationFound,
			ref Box aFaceLocation,
			ref Box aCropLocation,
			ref Box aFaceLocationRotated,
			ref Box aCropLocationRotated,
			bool aCropToPhoto,
			int aScaleFactor,
			ref int aEyeCount)
		{
			// aScaleFactor is in millipercent, so 25,000 means 25 percent. aRotationFound,
			// aEyeCount and the four Box values are written back through ref.
			return LowLevelAPI.ImageCropToFace(aInputImage, ref aOutputImage, aTryAllRotationsNeeded, aRotationsNeeded, ref aRotationFound, ref aFaceLocation, ref aCropLocation, ref aFaceLocationRotated, ref aCropLocationRotated, aCropToPhoto, aScaleFactor, ref aEyeCount);
		}


		/// <summary>
		/// Read codeline from cropped codeline images.
		/// </summary>
		/// <param name="aBlocking">If TRUE, DetectDocument waits for image operation to complete.
		/// If FALSE, function returns as soon as operation is queued for execution.</param>
		/// <param name="aInputImage">Pointer to UnManaged bitmap containing image for processing.</param>
		/// <param name="aVisibleLight">True if the image is from undocked Visible Light; False otherwise.</param>
		/// <param name="aOCRSettings">Image processing settings.</param>
		/// <param name="aOCRUserSettings">Image processing instructions.</param>
		/// <param name="aDocPosition">Document position.</param>
		/// <param name="aTooLight">True if image is too light; otherwise, False.</param>
		/// <param name="aDocUpsideDown">True if the image is upside-down; otherwise, False.</param>
		/// <param name="aThresholdUsed">Threshold used to find the codeline.</param>
		/// <param name="aDataCallback">Callback to pass loadable data messages to higher layers.</param>
		/// <param name="aParam">Pointer to application provided data.</param>
		/// <param name="aSequenceNum">Sequence number.</param>
		/// <param name="aEvent">Event to be activated upon task completion.</param>
		/// <param name="aImgSettings">Image detection settings.</param>
		/// <param name="aDocPosSettings">Document detection settings.</param>
		/// <param name="aDirtPosn">Positive number approximating to the distance above the thickness line that dirt has been detected in the codeline, 0 if no dirt or not enabled.</param>
		unsafe public static ErrorCode ReadCodeline(
			bool aBlocking,
			System.IntPtr aInputImage,
			bool aVisibleLight,
			ref OCRSettings aOCRSettings,
			ref OCRUserSettings aOCRUserSettings,
			ref Box aDocPosition,
			ref bool aTooLight,
			ref bool aDocUpsideDown,
			ref int aThresholdUsed,
			TORRADOR.Readers.FullPage.LowLevel.DataDelegate aDataCallback,
			IntPtr aParam,
			int aSequenceNum,
			WaitHandle aEvent,
			ref ImgSettings aImgSettings,
			ref DocPositionSettings aDocPosSettings,
			ref int aDirtPosn)

		{
			// The event is optional and sent as a raw handle; disposing it before a non-blocking
			// read completes leaves native code with a closed handle.
			System.IntPtr Event = System.IntPtr.Zero;
			if (aEvent != null)
			{
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			//
			// Convert callback.
			//
			MulticastDelegate DataCallback = null;
			// The data callback delivers the codeline results; the caller must keep the delegate
			// alive until any queued read has finished calling it.
			if (aDataCallback != null)
				DataCallback = aDataCallback;

			// The output flags, aTooLight, aDocUpsideDown, aThresholdUsed and aDirtPosn, are
			// written back through ref. With aBlocking false they may not yet hold results when
			// this returns.
			return LowLevelAPI.ImageReadCodeline(
				aBlocking,
				aInputImage,
				aVisibleLight,
				ref aOCRSettings,
				ref aOCRUserSettings,
				ref aDocPosition,
				ref aTooLight,
				ref aDocUpsideDown,
				ref aThresholdUsed,
				DataCallback,
				aParam,
				aSequenceNum,
				Event,
				ref aImgSettings,
				ref aDocPosSettings,
				ref aDirtPosn
			);
		}

		/// <summary>
		/// Read codeline from cropped codeline images with extended settings.
		/// </summary>
		/// <param name="aBlocking">If TRUE, DetectDocument waits for image operation to complete.
		/// If FALSE, function returns as soon as operation is queued for execution.</param>
		/// <param name="aInputImage">Pointer to UnManaged bitmap containing image for processing.</param>
		/// <param name="aVisibleLight">True if the image is from undocked Visible Light; False otherwise.</param>
		/// <param name="aOCRSettings">Image processing settings.</param>
		/// <param name="aOCRUserSettings">Image processing instructions.</param>
		/// <param name="aDocPosition">Document position.</param>
		/// <param name="aTooLight">True if image is too light; otherwise, False.</param>
		/// <param name="aDocUpsideDown">True if the image is upside-down; otherwise, False.</param>
		/// <param name="aThresholdUsed">Threshold used to find the codeline.</param>
		/// <param name="aDataCallback">Callback to pass loadable data messages to higher layers.</param>
		/// <param name="aParam">Pointer to application provided data.</param>
		/// <param name="aSequenceNum">Sequence number.</param>
		/// <param name="aEvent">Event to be activated upon task completion.</param>
		/// <param name="aImgSettings">Image detection settings.</param>
		/// <param name="aDocPosSettings">Document detection settings.</param>
		/// <param name="aDirtPosn">Positive number approximating to the distance above the thickness line that dirt has been detected in the codeline, 0 if no dirt or not enabled.</param>
		/// <param name="aCodelineLocation">The position of the codeline relative to the detected origin of the document.</param>
		/// <returns>Error-code.</returns>
		unsafe public static ErrorCode ReadCodelineEx(
			bool aBlocking,
			System.IntPtr aInputImage,
			bool aVisibleLight,
			ref OCRSettings aOCRSettings,
			ref OCRUserSettings aOCRUserSettings,
			ref Box aDocPosition,
			ref bool aTooLight,
			ref bool aDocUpsideDown,
			ref int aThresholdUsed,
			TORRADOR.Readers.FullPage.LowLevel.DataDelegate aDataCallback,
			IntPtr aParam,
			int aSequenceNum,
			WaitHandle aEvent,
			ref ImgSettings aImgSettings,
			ref DocPositionSettings aDocPosSettings,
			ref int aDirtPosn,
			ref Box aCodelineLocation)
		{
			// A null event is sent as IntPtr.Zero; a non-null one must outlive the queued
			// operation.
			System.IntPtr Event = System.IntPtr.Zero;
			if (aEvent != null)
			{
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			//
			// Convert callback.
			//
			MulticastDelegate DataCallback = null;
			// The caller must keep the delegate alive for as long as a queued read may call it.
			if (aDataCallback != null)
				DataCallback = aDataCallback;

			// This differs from ReadCodeline only by aCodelineLocation, which is passed by
			// reference for documents with more than one possible codeline position.
			return LowLevelAPI.ImageReadCodelineEx(
				aBlocking,
				aInputImage,
				aVisibleLight,
				ref aOCRSettings,
				ref aOCRUserSettings,
				ref aDocPosition,
				ref aTooLight,
				ref aDocUpsideDown,
				ref aThresholdUsed,
				DataCallback,
				aParam,
				aSequenceNum,
				Event,
				ref aImgSettings,
				ref aDocPosSettings,
				ref aDirtPosn,
				ref aCodelineLocation
			);
		}

		/// <summary>
		/// Read codeline from cropped codeline images.
		/// </summary>
		/// <param name="aBlocking">If TRUE, DetectDocument waits for image operation to complete.
		/// If FALSE, function returns as soon as operation is queued for execution.</param>
		/// <param name="aInputImage">Pointer to UnManaged bitmap containing image for processing.</param>
		/// <param name="aVisibleLight">True if the image is from undocked Visible Light; False otherwise.</param>
		/// <param name="aOCRSettings">Image processing settings.</param>
		/// <param name="aOCRUserSettings">Image processing instructions.</param>
		/// <param name="aDocPosition">Document position.</param>
		/// <param name="aTooLight">True if image is too light; otherwise, False.</param>
		/// <param name="aDocUpsideDown">True if the image is upside-down; otherwise, False.</param>
		/// <param name="aThresholdUsed">Threshold used to find the codeline.</param>
		/// <param name="aDataCallback">Callback to pass loadable data messages to higher layers.</param>
		/// <param name="aParam">Pointer to application provided data.</param>
		/// <param name="aSequenceNum">Sequence number.</param>
		/// <param name="aEvent">Event to be activated upon task completion.</param>
		/// <param name="aImgSettings">Image detection settings.</param>
		/// <param name="aDocPosSettings">Document detection settings.</param>
		/// <param name="aDirtPosn">Positive number approximating to the distance above the thickness line that dirt has been detected in the codeline, 0 if no dirt or not enabled.</param>
		/// <param name="aInputImageRear">Rear side codeline to be read.</param>
		/// <param name="aDocRearSide">Document analysed using rear image. To be used ONLY with MRAS_SCANNER_INSERT_FIRST and MRAS_SCANNER_INSERT_NON_FIRST flags.</param>
		unsafe public static ErrorCode ReadCodelineTwoSided(
			bool aBlocking,
			System.IntPtr aInputImage,
			bool aVisibleLight,
			ref OCRSettings aOCRSettings,
			ref OCRUserSettings aOCRUserSettings,
			ref Box aDocPosition,
			ref bool aTooLight,
			ref bool aDocUpsideDown,
			ref int aThresholdUsed,
			TORRADOR.Readers.FullPage.LowLevel.DataDelegate aDataCallback,
			IntPtr aParam,
			int aSequenceNum,
			WaitHandle aEvent,
			ref ImgSettings aImgSettings,
			ref DocPositionSettings aDocPosSettings,
			ref int aDirtPosn,
			System.IntPtr aInputImageRear,
			ref bool aDocRearSide)
		{
			// A null event is sent as IntPtr.Zero; otherwise the raw handle must stay open until
			// the read completes.
			System.IntPtr Event = System.IntPtr.Zero;
			if (aEvent != null)
			{
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			//
			// Convert callback.
			//
			MulticastDelegate DataCallback = null;
			// A null delegate leaves results reachable only through the ref outputs.
			if (aDataCallback != null)
				DataCallback = aDataCallback;

			// aInputImageRear is the rear codeline image, and aDocRearSide reports whether the
			// rear image was the one analysed.
			return LowLevelAPI.ImageReadCodelineTwoSided(
				aBlocking,
				aInputImage,
				aVisibleLight,
				ref aOCRSettings,
				ref aOCRUserSettings,
				ref aDocPosition,
				ref aTooLight,
				ref aDocUpsideDown,
				ref aThresholdUsed,
				DataCallback,
				aParam,
				aSequenceNum,
				Event,
				ref aImgSettings,
				ref aDocPosSettings,
				ref aDirtPosn,
				aInputImageRear,
				ref aDocRearSide
			);
		}

		/// <summary>
		/// Read codeline from cropped codeline images with extended settings.
		/// </summary>
		/// <param name="aBlocking">If TRUE, DetectDocument waits for image operation to complete.
		/// If FALSE, function returns as soon as operation is queued for execution.</param>
		/// <param name="aInputImage">Pointer to UnManaged bitmap containing image for processing.</param>
		/// <param name="aVisibleLight">True if the image is from undocked Visible Light; False otherwise.</param>
		/// <param name="aOCRSettings">Image processing settings.</param>
		/// <param name="aOCRUserSettings">Image processing instructions.</param>
		/// <param name="aDocPosition">Document position.</param>
		/// <param name="aTooLight">True if image is too light; otherwise, False.</param>
		/// <param name="aDocUpsideDown">True if the image is upside-down; otherwise, False.</param>
		/// <param name="aThresholdUsed">Threshold used to find the codeline.</param>
		/// <param name="aDataCallback">Callback to pass loadable data messages to higher layers.</param>
		/// <param name="aParam">Pointer to application provided data.</param>
		/// <param name="aSequenceNum">Sequence number.</param>
		/// <param name="aEvent">Event to be activated upon task completion.</param>
		/// <param name="aImgSettings">Image detection settings.</param>
		/// <param name="aDocPosSettings">Document detection settings.</param>
		/// <param name="aDirtPosn">Positive number approximating to the distance above the thickness line that dirt has been detected in the codeline, 0 if no dirt or not enabled.</param>
		/// <param name="aInputImageRear">Rear side codeline to be read.</param>
		/// <param name="aDocRearSide">Document analysed using rear image. To be used ONLY with MRAS_SCANNER_INSERT_FIRST and MRAS_SCANNER_INSERT_NON_FIRST flags.</param>
		/// <param name="aCodelineLocation">The position of the codeline relative to the detected origin of the document.</param>
		/// <returns>Error-code.</returns>
		unsafe public static ErrorCode ReadCodelineTwoSidedEx(
			bool aBlocking,
			System.IntPtr aInputImage,
			bool aVisibleLight,
			ref OCRSettings aOCRSettings,
			ref OCRUserSettings aOCRUserSettings,
			ref Box aDocPosition,
			ref bool aTooLight,
			ref bool aDocUpsideDown,
			ref int aThresholdUsed,
            TORRADOR.Readers.FullPage.LowLevel.DataDelegate aDataCallback,
            IntPtr aParam,
            int aSequenceNum,
			WaitHandle aEvent,
			ref ImgSettings aImgSettings,
			ref DocPositionSettings aDocPosSettings,
			ref int aDirtPosn,
			System.IntPtr aInputImageRear,
			ref bool aDocRearSide,
			ref Box aCodelineLocation)
		{
			// A null event is sent as IntPtr.Zero; a non-null one must stay undisposed while the
			// read is queued.
			System.IntPtr Event = System.IntPtr.Zero;
			if (aEvent != null)
			{
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			//
			// Convert callback.
			//
			MulticastDelegate DataCallback = null;
			// The caller keeps ownership of the delegate and must hold it for the lifetime of any
			// queued read.
			if (aDataCallback != null)
				DataCallback = aDataCallback;

			// This combines the two-sided read with the codeline location; argument order must
			// match the native signature exactly, because every parameter is positional.
			return LowLevelAPI.ImageReadCodelineTwoSidedEx(
				aBlocking,
				aInputImage,
				aVisibleLight,
				ref aOCRSettings,
				ref aOCRUserSettings,
				ref aDocPosition,
				ref aTooLight,
				ref aDocUpsideDown,
				ref aThresholdUsed,
				DataCallback,
				aParam,
				aSequenceNum,
				Event,
				ref aImgSettings,
				ref aDocPosSettings,
				ref aDirtPosn,
				aInputImageRear,
				ref aDocRearSide,
				ref aCodelineLocation
			);
		}


		/// <summary>
		/// Performs the similar security check that is performed automatically by reader during codeline reads
		/// Updates CRC validation results internal to doc string parser according to user data
		/// </summary>
		/// <param name="aBitmap">Unmanaged image for processing.</param>
		/// <param name="aCodeline">Document codeline.</param>
		/// <param name="aResult">Data content for the security check that could not be validated could be "OPT_CHAR" or "REFLECTIVE_MARK".</param>
		/// <returns>Error-code.</returns>
		unsafe public static ErrorCode PerformSecurityCheck(System.IntPtr aBitmap, string aCodeline, ref int aResult)
		{
			// The codeline is pinned as an ANSI string and freed in finally, so the pointer is
			// valid only while the native call runs.
			GCHandle hManageCodeline = Marshaller.CreatePinnedAnsiString(aCodeline);

			try
			{
				// aResult returns flags for the checks that could not be validated.
				return LowLevelAPI.ImagePerformSecurityCheck(aBitmap, hManageCodeline.AddrOfPinnedObject(), ref aResult);
			}
			finally
			{
				Marshaller.FreeGCHandles(hManageCodeline);
			}
		}


		/// <summary>
		/// Validates the Check digits in the Codeline
		///
		/// </summary>
		/// <param name="aCodeline">The Codeline string</param>
		/// <param name="aResult">Types of check digits in codeline which failed e.g "PASSPORT_DOB","PASSPORT_PN_TD3"</param>
		/// <returns>Error-code.</returns>
		unsafe public static ErrorCode ValidateCheckDigits(string aCodeline, ref int aResult)
		{
			// The pinned ANSI copy is freed right after the call, so native code must finish with
			// it before returning.
			GCHandle hManageCodeline = Marshaller.CreatePinnedAnsiString(aCodeline);
			try
			{
				// aResult carries the check-digit types that failed.
				return LowLevelAPI.ValidateCheckDigits(hManageCodeline.AddrOfPinnedObject(), ref aResult);
			}
			finally
			{
				Marshaller.FreeGCHandles(hManageCodeline);
			}
		}

		/// <summary>
		/// Converts an image from one format to another.
		/// </summary>
		/// <param name="aDestinationFormat">Destination image format.</param>
		/// <param name="aInBuffer">Input buffer, containing data to be converted into new file type.</param>
		/// <param name="aOutBuffer">Output buffer, allocated to the size reported by the first conversion call.
		/// NULL if the conversion failed.</param>
		/// <returns>Error-code.</returns>
		unsafe public static ErrorCode ConvertFormat(ImageFormats aDestinationFormat, byte[] aInBuffer, out byte[] aOutBuffer)
		{
			// This uses a two-call pattern: the first call passes a null output buffer to get the
			// required size in newSize, and the second call fills a buffer of that size.
			ErrorCode retError = ErrorCode.NO_ERROR_OCCURRED;
			int newSize = 0;

			// A null aInBuffer causes aInBuffer.Length to throw before any native call is made.
			GCHandle hManageInBuffer = GCHandle.Alloc(aInBuffer, GCHandleType.Pinned);

			try
			{
				// The destination format enum is passed as its underlying integer value.
				retError = LowLevelAPI.ImageConvertFormat(((Int32)aDestinationFormat), hManageInBuffer.AddrOfPinnedObject(), aInBuffer.Length, IntPtr.Zero, ref newSize);
			}
			finally
			{
				Marshaller.FreeGCHandles(hManageInBuffer);
			}

			// If the size query fails, aOutBuffer is set to null and the error is returned without
			// a second call.
			if (retError == ErrorCode.NO_ERROR_OCCURRED)
			{
				// The array is sized from the first call; newSize is passed by ref again, and the
				// array is not resized to whatever the second call writes back.
				aOutBuffer = new byte[newSize];

				// The input is pinned again because the handle from the size query was already
				// freed; both buffers must stay pinned for the whole second call.
				GCHandle hManageLocalInBuffer = GCHandle.Alloc(aInBuffer, GCHandleType.Pinned);
				GCHandle hManageLocalOutBuffer = GCHandle.Alloc(aOutBuffer, GCHandleType.Pinned);

				try { 
					retError = LowLevelAPI.ImageConvertFormat(((Int32)aDestinationFormat), hManageLocalInBuffer.AddrOfPinnedObject(), aInBuffer.Length, hManageLocalOutBuffer.AddrOfPinnedObject(), ref newSize); 
				}
				finally
				{
					Marshaller.FreeGCHandles(hManageLocalInBuffer);
					Marshaller.FreeGCHandles(hManageLocalOutBuffer);
				}
			}
			else
				aOutBuffer = null;

			// A failure in the second call is returned along with the allocated output array, so
			// callers must check the error before using aOutBuffer.
			return retError;
		}

		/// <summary>
		/// Processes the image for use locally, pre-END upload.
		/// </summary>
		/// <param name="aBlocking">If TRUE, DetectDocument waits for image operation to complete.
		/// If FALSE, function returns as soon as operation is queued for execution.</param>
		/// <param name="aInputImage">Pointer to unmanaged bitmap containing image to process.</param>
		/// <param name="aLight">LIGHT_RED, LIGHT_GREEN, LIGHT_BLUE, LIGHT_IRFULL, LIGHT_IRPART, LIGHT_UV, 
		/// LIGHT_WHITE, LIGHT_IR, LIGHT_COAX_VIS, or LIGHT_COAX_IR.</param>
		/// <param name="aLightingBanks">Source side of image. Default is LIGHT_BANK_ALL.</param>
		/// <param name="aColour">True if colour or false if monochrome processing required.</param>
		/// <param name="aOperations">Image processing operations bitfield.</param>
        /// <param name="aDMQuality">Parameter to pass image quality settings to DM.</param>
        /// <param name="aCorrectionMatrix">DM colour correction matrix id.</param>
        /// <param name="aGammaValue">DM gamma value.</param>
        /// <param name="aCamSettings">Camera settings.</param>
		/// <param name="aDocDetectSettings">Duty settings.</param>
		/// <param name="aDocPosition">Document position.</param>
		/// <param name="aDataCallback">Callback to pass loadable data messages to higher layers.</param>
		/// <param name="aParam">Pointer to application provided data.</param>
		/// <param name="aSequenceNum">Sequence number used for the data callback.</param>
		/// <param name="aEvent">Event to be activated upon task completion.</param>
		/// <param name="aDocPosSettings">Document detection settings.</param>
		unsafe public static ErrorCode PostProcessImage(
			bool aBlocking,
			System.IntPtr aInputImage,
			int aLight,
			int aLightingBanks,
			bool aColour,
			int aOperations,
			int aDMQuality,
			int aCorrectionMatrix,
			float aGammaValue,

			ref CameraSettings aCamSettings,
			ref DocDetectSettings aDocDetectSettings,
			ref Box aDocPosition,
			TORRADOR.Readers.FullPage.LowLevel.DataDelegate aDataCallback,
			System.IntPtr aParam,
			int aSequenceNum,
			WaitHandle aEvent,
			ref DocPositionSettings aDocPosSettings)
		{
			// The event is optional; its raw handle must stay open until a non-blocking
			// post-process signals completion.
			System.IntPtr Event = System.IntPtr.Zero;
			if (aEvent != null)
			{
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			//
			// Convert callback.
			//
			MulticastDelegate DataCallback = null;
			// The processed image is delivered through the data callback, so the delegate must
			// stay referenced until the queued operation finishes.
			if (aDataCallback != null)
				DataCallback = aDataCallback;

			// aOperations is a bit mask of the PP_ constants, for example PP_DEMOSAIC | PP_CROP =
			// 0x1 | 0x8 = 0x9. aLight uses the Camera LIGHT_ flags and aLightingBanks uses the
			// LIGHT_BANK_ flags.
			return LowLevelAPI.ImagePostProcessImage(
				aBlocking,
				aInputImage,
				aLight,
				aLightingBanks,
				aColour,
				aOperations,
				aDMQuality,
                aCorrectionMatrix,
                aGammaValue,
                ref aCamSettings,
				ref aDocDetectSettings,
				ref aDocPosition,
				DataCallback,
				aParam,
				aSequenceNum,
				Event,
				ref aDocPosSettings
			);
		}

		/// <summary>
		/// Processes the images of both sides of a note for use locally, pre-END upload.
		/// </summary>
		/// <param name="aBlocking">If TRUE, DetectDocument waits for image operation to complete.
		/// If FALSE, function returns as soon as operation is queued for execution.</param>
		/// <param name="aInputImage">Pointer to unmanaged bitmap containing image to process.</param>
		/// <param name="aLight">LIGHT_RED, LIGHT_GREEN, LIGHT_BLUE, LIGHT_IRFULL, LIGHT_IRPART, LIGHT_UV, 
		/// LIGHT_WHITE, LIGHT_IR, LIGHT_COAX_VIS, or LIGHT_COAX_IR.</param>
		/// <param name="aLightingBanks">Source side of image. Default is LIGHT_BANK_ALL.</param>
		/// <param name="aColour">True if colour or false if monochrome processing required.</param>
		/// <param name="aOperations">Image processing operations bitfield.</param>
        /// <param name="aDMQuality">Parameter to pass image quality settings to DM.</param>
        /// <param name="aCorrectionMatrix">DM colour correction matrix id.</param>
        /// <param name="aGammaValue">DM gamma value.</param>
        /// <param name="aCamSettings">Camera settings.</param>
		/// <param name="aDocDetectSettings">Duty settings.</param>
		/// <param name="aDocPosition">Document position.</param>
		/// <param name="aDocPositionSide2">Image position on rear side.</param>
		/// <param name="aDataCallback">Callback to pass loadable data messages to higher layers.</param>
		/// <param name="aParam">Pointer to application provided data.</param>
		/// <param name="aSequenceNum">Sequence number used for the data callback.</param>
		/// <param name="aEvent">Event to be activated upon task completion.</param>
		/// <param name="aDocPosSettings">Document detection settings.</param>
		/// <param name="aDocPosSettingsSide2">Document detection settings.</param>
		unsafe public static ErrorCode PostProcessImageTwoSided(
			bool aBlocking,
			System.IntPtr aInputImage,
			int aLight,
			int aLightingBanks,
			bool aColour,
			int aOperations,
			int aDMQuality,
			int aCorrectionMatrix,
			float aGammaValue,

			ref CameraSettings aCamSettings,
			ref DocDetectSettings aDocDetectSettings,
			ref Box aDocPosition,
			ref Box aDocPositionSide2,
			TORRADOR.Readers.FullPage.LowLevel.DataDelegate aDataCallback,
			System.IntPtr aParam,
			int aSequenceNum,
			WaitHandle aEvent,
			ref DocPositionSettings aDocPosSettings,
			ref DocPositionSettings aDocPosSettingsSide2)
		{
			// A null event is sent as IntPtr.Zero; otherwise the handle must outlive the queued
			// work.
			System.IntPtr Event = System.IntPtr.Zero;
			if (aEvent != null)
			{
				Event = aEvent.SafeWaitHandle.DangerousGetHandle();
			}

			//
			// Convert callback.
			//
			MulticastDelegate DataCallback = null;
			// Keep the delegate referenced until both sides have been delivered.
			if (aDataCallback != null)
				DataCallback = aDataCallback;

			// Side 1 and side 2 each have their own position and position-settings arguments;
			// swapping them would process each side with the other side's geometry.
			return LowLevelAPI.ImagePostProcessImageTwoSided(
				aBlocking,
				aInputImage,
				aLight,
				aLightingBanks,
				aColour,
				aOperations,
				aDMQuality,
				aCorrectionMatrix,
				aGammaValue,
				ref aCamSettings,
				ref aDocDetectSettings,
				ref aDocPosition,
				ref aDocPositionSide2,
				DataCallback,
				aParam,
				aSequenceNum,
				Event,
				ref aDocPosSettings,
				ref aDocPosSettingsSide2);
		}

		/// <summary>
		/// Marshal an unmanaged pointer containing data into a managed Codeline Measurements object.
		/// </summary>
		public static TORRADOR.Readers.FullPage.QaCodelineMeasurements PtrToQaCodelineMeasurements(
			IntPtr aDataHandle,
			int aDataLength)
		{
			// The conversion and its length handling are done in Marshaller; aDataLength must
			// describe the data behind aDataHandle.
			return TORRADOR.Readers.Interop.Marshaller.PtrToQaCodelineMeasurements(aDataHandle, aDataLength);
		}
	}
}
