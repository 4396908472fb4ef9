using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using TORRADOR.Readers.Interop;

namespace TORRADOR.Readers.FullPage
{
	public class Authentication
	{
		/// <summary>
		/// This callback is used to get the images that are used in the authentication process. Pattern 1,2,
		/// and 3, Blank Areas 1 and 2, Confirm. The data type will indicate which are available.
		/// Note that the meaning of the first 2 bitmap/threshold pairs depends on the datatype.
		/// </summary>
		/// <param name="aDataType">Whcih data type is being returned.</param>
		/// <param name="aSnippet1">Snippet, depends on Datatype as to how this is interpreted.</param>
		/// <param name="aThresh1">The actual threshold value used for the 1st pair. </param>
		/// <param name="aSnippet2">Snippet, depends on Datatype as to how this is interpreted</param>
		/// <param name="aThresh2">The actual threshold value used for the 2nd pair. </param>
		public delegate void ImageDelegate(DataType aDataType, Bitmap aSnippet1, string aThresh1, Bitmap aSnippet2, string aThresh2);
		/// <summary>
		/// This callback is used to get all of the results from the execution as it is processed.
		/// </summary>
		/// <param name="aResultType">Describes what the data of the result is used for</param>
		/// <param name="aResult">The result string.</param>
		public delegate void ResultDelegate(Result aResultType, string aResult);

		/// <summary>
		/// A null callback passes null to native code so it is not called at all. Otherwise a
		/// static wrapper delegate is passed, which stays reachable and is not collected while
		/// native code holds it.
		/// </summary>
		public static ErrorCode SetCallbacks(ImageDelegate aImageCallback, ResultDelegate aResultCallback, ImageDelegateEx aImageCallbackEx)
		{
			// The real callbacks are stored before registration so a native call arriving during
			// registration finds them set.
			realImageCallback = aImageCallback;
			realResultCallback = aResultCallback;
			realImageCallbackEx = aImageCallbackEx;

			// MulticastDelegate lets the three different wrapper delegate types share one nullable
			// local type.
			MulticastDelegate tmpImgCB = null;
			MulticastDelegate tmpresCB = null;
			MulticastDelegate tmpImgCBEx = null;

			if (realImageCallback != null)
			{
				tmpImgCB = internalImageCallback;
			}

			if (realResultCallback != null)
			{
				tmpresCB = internalResultCallback;
			}

			if (realImageCallbackEx != null)
			{
				tmpImgCBEx = internalImageCallbackEx;
			}

			return AuthenticationInterop.SetAuthenticationCallbacks(tmpImgCB, tmpresCB, tmpImgCBEx);
		}

		/// <summary>
		/// This callback is used to get the images that are used in the authentication process. Pattern 1,2,
		/// and 3, Blank Areas 1 and 2, Confirm. The data type will indicate which are available.
		/// Note that the meaning of the first 2 bitmap/threshold pairs depends on the datatype.
		/// </summary>
		/// <param name="aDataType">Which data type is being returned.</param>
		/// <param name="aSnippet1">Snippet, depends on Datatype as to how this is interpreted.</param>
		/// <param name="aThresh1">The actual threshold value used for the 1st pair. </param>
		/// <param name="aSnippet2">Snippet, depends on Datatype as to how this is interpreted</param>
		/// <param name="aThresh2">The actual threshold value used for the 2nd pair. </param>
		private static void MarshalledImageCallback(IntPtr aParam, DataType aDataType, IntPtr aSnippet1, uint aSnippet1Length, string aThresh1, IntPtr aSnippet2, uint aSnippet2Length, string aThresh2)
		{
			// Guards against callbacks arriving after the caller's callback was cleared.
			if (realImageCallback == null)
			{
				return;
			}

			// Both snippets are converted even when the data type uses only one of them.
			Bitmap bitmap1 = Marshaller.PtrToBitmap(aSnippet1, Convert.ToInt32(aSnippet1Length));
			Bitmap bitmap2 = Marshaller.PtrToBitmap(aSnippet2, Convert.ToInt32(aSnippet2Length));

			realImageCallback(aDataType, bitmap1, aThresh1, bitmap2, aThresh2);
		}

		/// <summary>
		/// This callback is used to get all of the results from the execution as it is processed.
		/// </summary>
		/// <param name="aResultType">Describes what the data of the result is used for</param>
		/// <param name="aResult">The result string.</param>
		private static void MarshalledResultCallback(IntPtr aParam, Result aResultType, string aResult)
		{
			if (realResultCallback == null)
			{
				return;
			}

			realResultCallback(aResultType, aResult);
		}

		/// <summary>
		/// This callback is used to get the images that are used in the authentication process.
		/// Each process and item of the process is returned.
		/// </summary>
		/// <param name="aImage">Main Image</param>
		/// <param name="aImageLength">Length of image data</param>
		/// <param name="aProcessName">Name of currently running process</param>
		/// <param name="aItemName">Name of currently running process step</param>
		/// <param name="aImageRect">Region of interest within target image</param>
		/// <param name="aLightSource">Main Image Light Source</param>
		private static void MarshalledImageCallbackEx(IntPtr aParam, IntPtr aImage, uint aImageLength, string aProcessName, string aItemName, AuthRect aImageRect, AuthLightSource aLightSource)
		{
			// Same guard as the other wrappers; the extended callback is optional.
			if (realImageCallbackEx == null)
			{
				return;
			}

			// The length arrives as uint; Convert.ToInt32 throws OverflowException above
			// int.MaxValue rather than wrapping.
			Bitmap bitmap = Marshaller.PtrToBitmap(aImage, Convert.ToInt32(aImageLength));

			realImageCallbackEx(bitmap, aProcessName, aItemName, aImageRect, aLightSource);
		}

		/// <summary>
		/// This enumeration tells you the image data type provided in the Image Callback function.
		/// The image returned is generally the snippet from the full image on a pass or fail,
		/// or for the confirm type it is the confirm image.
		/// </summary>
		public enum DataType
		{
			AUTH_PATTERN1,
			AUTH_PATTERN2,
			AUTH_PATTERN3,
			AUTH_CONFIRM,
			AUTH_CONFIRM_TAMPER,
			AUTH_BLANK_AREA,
			AUTH_BLANK_AREA2,
			AUTH_UV_DULL,
			AUTH_IR_PATTERN,
			AUTH_IR_PATTERN2,
			AUTH_VIS_PATTERN,
			AUTH_UV_PATTERN,
			AUTH_UV_PATTERN2,
			AUTH_IR_INSERT,
			AUTH_VIS_INSERT,
			AUTH_UV_INSERT,
			CUSTOM,
		}

		public enum Result
		{
			AUTH_RESULT_FAILS,
			AUTH_RESULT_SUCCESS,
			AUTH_RESULT_RESULTS,
			AUTH_RESULT_DOCUMENT_ID,
			AUTH_RESULT_DOCUMENT_NAME,
			AUTH_RESULT_CONFIDENCE,
			AUTH_RESULT_CONFIDENCE_THRESHOLD,
		}

		public enum AuthLightSource
		{
			LightSource_Infared,
			LightSource_Visible,
			LightSource_UV,
			LightSource_Confirm,
			LightSource_Damage,
			LightSource_VisibleSide,
			/// <summary>
			/// LightSource_Count is the number of light sources, not a light source.
			/// </summary>
			LightSource_Count
		}

		/// <summary>
		/// Pack = 1 with four ints and a float gives a 20-byte layout with no padding, matching the
		/// native struct passed by value.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct AuthRect
		{
			public int X;
			public int Y;
			public int W;
			public int H;
			public float Angle;
		}

		/// <summary>
		/// This callback is used to get the images that are used in the authentication process.
		/// Each process and item of the process is returned.
		/// </summary>
		/// <param name="aImage">Main Image</param>
		/// <param name="aProcessName">Name of currently running process</param>
		/// <param name="aItemName">Name of currently running process step</param>
		/// <param name="aImageRect">Region of interest within target image</param>
		/// <param name="aLightSource">Main Image Light Source</param>
		public delegate void ImageDelegateEx(Bitmap aImage, string aProcessName, string aItemName, AuthRect aImageRect, AuthLightSource aLightSource);
		/// <summary>
		/// Held in static fields so the delegates passed to native code are never collected while
		/// they are registered.
		/// </summary>
		private static AuthenticationImageDelegate internalImageCallback = new AuthenticationImageDelegate(MarshalledImageCallback);
		private static AuthenticationResultDelegate internalResultCallback = new AuthenticationResultDelegate(MarshalledResultCallback);
		private static AuthenticationImageDelegateEx internalImageCallbackEx = new AuthenticationImageDelegateEx(MarshalledImageCallbackEx);

		private static ImageDelegate realImageCallback = null;
		private static ResultDelegate realResultCallback = null;
		private static ImageDelegateEx realImageCallbackEx = null;
	}
}
