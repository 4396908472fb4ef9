using TORRADOR.Readers.FullPage;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace TORRADOR.Readers.Modules
{
    /*! \brief Encapsulates the functionality of the TORRADOR.Readers API around contactless chips (RF), especially ePassports (emrtds), eIDs, and mDLs.

     The full page application version of this module has more capabilities than
     the hybrid application.  For example, in the FP application it is possible to
     re-enable the RF reader if it has been disabled sufficiently to actually connect
     to a chip, by calling RF::Resume().
*/
    public class RF
    {
        /*! \brief Contains the flags used by RF::Open() when attempting to connect to
         * a chip (commonly referred to as a 'book') to indicate which authentication
		 * methods it should try.  The method uses the available methods iteratively
		 * if more than one method has been allowed.
         *
		 */
        public enum AllowedPasswordMethods
        {
            /// <summary>
            /// These are ordinal values, not bit flags. Each value names a complete combination of
            /// methods to try.
            /// </summary>
            ALLOWED_METHOD_MRZ = 0,        //!< Can try just MRZ - always on.

            ALLOWED_METHOD_MRZ_CAN = 1,    //!< Can try MRZ and CAN.

            ALLOWED_METHOD_PIN = 2,        //!< Can try just PIN.

            ALLOWED_METHOD_PIN_CAN = 3,    //!< Can try PIN and CAN.

            ALLOWED_METHOD_PIN_CAN_PUK = 4 //!< Can try PIN, CAN, and PUK.
        };

        /*! \brief Contains the application mode options for the RF SDK.
         */
        public enum RF_APPLICATION_MODE
        {
            /// <summary>
            /// These values are distinct powers of two and so can be combined bitwise. For example,
            /// EPASSPORT | EID gives 0x3. No Flags attribute is declared, so combined values print
            /// as numbers.
            /// </summary>
            EPASSPORT = 0x1,
            EID = 0x2,
            EDL = 0x4,
            IDL = 0x8
        };

        /*! \brief Used to record the result of the basic access control authentication.
         * Must be set before calling RF::Open(), or RF::Open() will return an error.
         */
        public enum AccessControlPasswordMethod
        {
            PASSWORD_MRZ_REQUIRED_FIELDS_ONLY, //!< The available fields of the MRZ required to connect to chip.

            PASSWORD_MRZ,       //!< All of the MRZ.

            PASSWORD_CAN        //!< The eID Card Access Number.
        };

        /*! \brief Used to record the terminal type for eID operations.
         * Must be set before calling RF::Open(), or RF::Open() will return an error.
         */
        public enum TORRADORReaderTerminalType
        {
            /// <summary>
            /// The explicit values must match the native terminal type codes.
            /// </summary>
            INSPECTION_SYSTEM = 0,

            AUTHENTICATION_TERMINAL = 1,

            SIGNATURE_TERMINAL = 2
        };

        /*! \brief The antenna configurations used when connecting to a chip.
         */
        public enum AntennaMode
        {
            /// <summary>
            /// The explicit values are passed straight to native code and must stay in step with
            /// it.
            /// </summary>
            AM_SINGLE = 0,                                  //!< Single antenna.

            AM_DUAL_USE_DATA_PAGE = 1,                      //!< Dual-use reader, data page antenna.

            AM_DUAL_USE_NON_DATA_PAGE = 2,                  //!< Dual-use reader, non data page antenna.

            AM_DUAL_USE_DATA_PAGE_THEN_NON_DATA_PAGE = 3,   //!< Dual-use reader, data page antenna first, then the non data page one.

            AM_DUAL_USE_NON_DATA_PAGE_THEN_DATA_PAGE = 4,   //!< Dual-use reader, non data page antenna first, then the data page one.

            AM_DUAL_USE_LAST_FOUND_FIRST = 5                //!< Dual-use reader, the antenna last found first.
        };

        /*! \brief A three-way result: failed, not performed, or succeeded.
         */
        public enum TriState
        {
            /// <summary>
            /// The values are signed so that a sign test separates failure (&lt; 0), not performed
            /// (0) and success (&gt; 0).
            /// </summary>
            TS_FAILURE = -1,        //!< Performed and failed.

            TS_NOT_PERFORMED = 0,   //!< Not performed.

            TS_SUCCESS = 1          //!< Performed and succeeded.
        };

        /*! \brief The various physical chip items that may be requested by calls to
		 * the various Get and Validate RF functions in this on-demand module.
		 * There is a one-to-one mapping onto the MRTDICAO::MRTD_EF_ items for master list
		 * items, and onto the MRTDICAO::MRTD_DG items for DG items.
         * This is defined in the MRTDICAO namespace, but we redefine it here in terms of
         * a typedef to avoid programmers needing to include MRTDLib.hpp. You can simply
         * cast the values to either type to pass them in in C++.
         */
        public enum RFItem
        {
            /// <summary>
            /// The values are implicit and sequential starting from 0, so the order is part of the
            /// contract with native code. RFID_DG1 = 2, RFID_DG16 = 17, RFID_EF_CVCA = 18 and
            /// NUM_RF_ITEMS = 19. Inserting or reordering entries shifts every later value.
            /// </summary>
            RFID_EF_COM,   //!< 'Master list' item: EF.COM

            RFID_EF_SOD,   //!< 'Master list' item: EF.SOD

            RFID_DG1,      //!< 'Data Group' item: EF.DG1

            RFID_DG2,      //!< 'Data Group' item: EF.DG2

            RFID_DG3,      //!< 'Data Group' item: EF.DG3

            RFID_DG4,      //!< 'Data Group' item: EF.DG4

            RFID_DG5,      //!< 'Data Group' item: EF.DG5

            RFID_DG6,      //!< 'Data Group' item: EF.DG6

            RFID_DG7,      //!< 'Data Group' item: EF.DG7

            RFID_DG8,      //!< 'Data Group' item: EF.DG8

            RFID_DG9,      //!< 'Data Group' item: EF.DG9

            RFID_DG10,     //!< 'Data Group' item: EF.DG10

            RFID_DG11,     //!< 'Data Group' item: EF.DG11

            RFID_DG12,     //!< 'Data Group' item: EF.DG12

            RFID_DG13,     //!< 'Data Group' item: EF.DG13

            RFID_DG14,     //!< 'Data Group' item: EF.DG14

            RFID_DG15,     //!< 'Data Group' item: EF.DG15

            RFID_DG16,     //!< 'Data Group' item: EF.DG16

            RFID_EF_CVCA,  //!< 'Card Access' item: EF.CVCA

            /// <summary>
            /// NUM_RF_ITEMS is a count, not a file. Valid items are 0 to NUM_RF_ITEMS - 1.
            /// </summary>
            NUM_RF_ITEMS //!< The number of RF items we can access.
        };

        /*! \brief The possible return values frpm the RFID::RFValidateSignature() and
         * RFID::RFValidateDataGroup() methods.
         * This is defined in the MRTDICAO namespace, but we redefine it here in terms of
         * a typedef to avoid programmers needing to include MRTDLib.hpp. You can simply
         * cast the values to either type to pass them in in C++.
         */
        public enum ValidationCode
        {
            /// <summary>
            /// NOT_PERFORMED is -1, so a zeroed result reads as INVALID rather than as not
            /// performed.
            /// </summary>
            RFID_VC_NOT_PERFORMED = -1, //!< Validation has not been performed.

            RFID_VC_INVALID = 0,        //!< Validation attempted - situation is 'invalid'.

            RFID_VC_VALID = 1,           //!< Validation attempted - situation is 'valid'.

            RFID_VC_VALID_WITH_REVOKED_CERT = 2, //!< Validation attempted - situation is 'valid', and a revoked certificate was involved

            RFID_VC_NO_DSC_LOADED = 3, //!< Validation attempted but no DSC certificate loaded.

            RFID_VC_NO_CSC_LOADED = 4  //!< Validation attempted but no CSC certificate loaded.
        };

        /*! \brief The type of the eIDRT Doc Signer certificate check that should be attempted.
  		 */
        public enum DocSignerCertMode
        {
            /// <summary>
            /// Numbering starts at 1, so 0 is not a valid mode.
            /// </summary>
            DSCM_ON_CHIP_ONLY = 1,              //!< Use the on-chip certificate.

            DSCM_EXTERNAL_ONLY = 2,             //!< Use an external certificate ('virtual AIP' mode).

            DSCM_ON_CHIP_THEN_EXTERNAL = 3,     //!< Use the on-chip certificate, and if that returns 'no certificate' use an external one.

            DSCM_EXTERNAL_THEN_ON_CHIP = 4,     //!< Use an external certificate, and if that returns 'no certificate' use an on-chip one.

            DSCM_USE_3M_ISS = 5,                //!< Use the certificate(s) from the 'PELDERIO ISS'
        }

        /*! \brief The possible sources of external country signer certificates
		 * when performing the eIDRT Doc Signer certificate check.
		 */
        public enum ExternalCertMode
        {
            /// <summary>
            /// Numbering starts at 1, so 0 is not a valid source.
            /// </summary>
            ECM_CERT_FILE_STORE = 1,    //!< The TORRADOR.Readers. hybrid application Certificate File Store installed in TORRADOR.Readers.Install/certs.

            ECM_CERT_CALLBACK = 2,      //!< The callback set via RF::SetCertificateCallback().

            ECM_SIGN_REQUEST = 3,       //!< A request made via a callback set via RF::SetSignRequestCallback().

            ECM_USE_3M_ISS = 4          //!< Ignore any external source calls and use the PELDERIO ISS.
        };
        
        /*! \brief The Certificate type requested by the TORRADOR.Readers. hybrid application
         * when it calls the callback set by RF::SetCertificateCallback()
         *
		 * The different types of Certificate that the ICAO eID Recommended Practise
         * mentions and that we support.
         * This is defined in the MRTDICAO namespace, but we redefine it here in terms of
         * a typedef to avoid programmers needing to include MRTDLib.hpp. You can simply
         * cast the values to either type to pass them in in C++.
         */
        public enum CertType
        {
            /// <summary>
            /// 0 is reserved for an invalid type, so a zero-initialised value never names a real
            /// certificate.
            /// </summary>
            CT_INVALID = 0,                //!< Invalid Cert Type

            CT_DOC_SIGNER_CERT = 1,        //!< Doc Signer Certificate - DS

            CT_COUNTRY_SIGNER_CERT = 2,    //!< Country (Document) Signer Certicate - CS

            CT_CERTIFICATE_REVOCATION_LIST = 3, //!< CRL File

            CT_CVCA_CERT = 4,                   //!< CVCA (Card Verifiable) Certificate, such as eIDRT defines.

            CT_DV_CERT = 5,                     //!< DV (Card Verifiable) Certificate, such as eIDRT defines.

            CT_IS_CERT = 6,                     //!< IS (Card Verifiable) Certificate, such as eIDRT defines.

            CT_IS_PRIVATE_KEY = 7,              //!< CVCA Certificate Private Key, such as eIDRT defines.

            CT_AT_CERT = 8,                     //!< AT (Card Verifiable) Certificate, such as eIDRT defines.
        }

        //! \brief Contains the data required to authenticate a reader to a passport chip.
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RFAccessControlPasswords
        {
            /// <summary>
            /// Each ByValTStr field is an inline, fixed-size, null-terminated buffer. A longer
            /// string is truncated to SizeConst - 1 characters. Pack = 1 removes padding, so with
            /// ANSI characters the struct is 200 + 40 + 40 + 40 + 10 = 330 bytes, and the field
            /// order must match the native layout.
            /// </summary>
            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Interop.Constants.MAX_CODELINE_LENGTH )]
                public string puFullMRZ;

            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Interop.Constants.MAX_CODELINE_FIELD_LENGTH )]
                public string puDocNumber;

            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Interop.Constants.MAX_CODELINE_FIELD_LENGTH )]
                public string puDateOfBirth;

            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Interop.Constants.MAX_CODELINE_FIELD_LENGTH )]
                public string puDateOfExpiry;

            /// <summary>
            /// The card access number buffer is 10 bytes, which leaves room for at most 9
            /// characters before the terminator.
            /// </summary>
            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 10 )]
                public string puCardAccessNumber;
        };
                
        /*! \brief Encapsulates function ErrorCode RFInitialise().
         * This function must be called before anything else in the TORRADOR.Readers. hybrid RF SDK
         *
         */
        public static ErrorCode Initialise(RFIDSettings aSettings            //!< [in] the RFIDSettings details
												, FullPage.LowLevel.BacDelegate aBacStringCallback
												, FullPage.LowLevel.DataDelegate aRFProgressCallback  //!< [in] Function to call with data progress notifications
												, bool aMRZDataRequiredFieldsOnly       //!< [in] Read mrz data required fields only
												, bool aStartSuspended = true          //!< [in/opt=true] Whether RF component should start suspended
												, IntPtr aParam = default)             //!< [in] Context object
        {
            // aSettings is a by-value copy, so passing it by ref only lets native code read or
            // write this local copy. Any changes never reach the caller.
            return Interop.LowLevelAPI.RFInitialise(ref aSettings
												, aBacStringCallback
												, aRFProgressCallback
												, aMRZDataRequiredFieldsOnly
												, aStartSuspended
												, aParam);
        }

        /*! \brief Encapsulates function ErrorCode RFSetRFPasswordCallback().
         * Allows the user to set/reset a callback function that supports non-PACE
         * BAC data - e.g. password information - passed in from the reader on demand.
         *
         */
        public static ErrorCode SetRFPasswordCallback(RFPasswordDelegate passwordCallback //!< [in] Callback to use for password callbacks to the SDK, or null to reset to none.
												)          
        {
            // Passing null clears the callback. A delegate handed to native code must be kept
            // referenced by the caller for as long as it stays registered, or the garbage
            // collector may collect it.
            return Interop.LowLevelAPI.RFSetRFPasswordCallback(passwordCallback);
        }

		/*! \brief Encapsulates function ErrorCode RFSetCertificateCallback().
         * Allows the user to set/reset a callback function that the RF SDK
         * can use to obtain certificates from third party certificate streams.
         *
         */
        public static ErrorCode SetCertificateCallback(CertificateDelegate certCallback //!< [in] Callback to use for certificate callbacks to the SDK, or null to reset to none.
												)          
        {
            // Passing null resets to no certificate callback. Keep the delegate referenced for as
            // long as it stays registered.
            return Interop.LowLevelAPI.RFSetCertificateCallback(certCallback);
        }

        //! \brief Encapsulates function ErrorCode RFShutdown().
        /*  Frees resources used by the RF SDK.  Destructor.
		*
		*  Calling this is optional - you can also simply kill the executable.
		*/ 
        public static ErrorCode Shutdown()
        {
            // Every RF wrapper here is static and holds no state, so after shutdown only the
            // native state matters.
            return Interop.LowLevelAPI.RFShutdown();
        }

        //! \brief Encapsulates function ErrorCode RFCancelQueue().
        /*  Cancels all requests in the current processing queue.
         *
         *
		*  Returns NO_ERROR_OCCURRED, 
				RF_NOT_INITIALISED
        */
        public static ErrorCode CancelQueue()
        {
            return Interop.LowLevelAPI.RFCancelQueue();
        }

        //! \brief Encapsulates function ErrorCode RFAbort().
        /* Stops polling the RF reader;  If polling was active, ends polling.
		*
		* Returns NO_ERROR_OCCURRED, 
				RF_NOT_INITIALISED
		*
        */ 
        public static ErrorCode Abort()
        {
            return Interop.LowLevelAPI.RFAbort();
        }
		//! \brief Encapsulates function bool IsRFInitialised().
		/* Determines whether the RF SDK has been initialised or not.
		*
		* Returns true if init'ed, false if not.
		*
		*/	
		public static bool IsInitialised()
		{
            // This reports state held on the native side; the wrapper itself keeps none.
            return Interop.LowLevelAPI.IsRFInitialised();
		}

		//! \brief Encapsulates function bool IsRFSuspended().
		/* Determines whether the RF SDK has been suspended or not.
		*
		* Returns true if suspended, false if not.
		*
		*/	
		public static bool IsSuspended()
		{
            // Suspension state lives on the native side.
            return Interop.LowLevelAPI.IsRFSuspended();
		}

        //! \brief Encapsulates function ErrorCode RFResume().
        /* Resumes the RF components SDK if it is currently suspended.
         * If resumed and in polling mode, (re-initiates polling if it had been previously running).
		*
		* Returns NO_ERROR_OCCURRED, 
				RF_NOT_INITIALISED
		*
        */ 
        public static ErrorCode Resume()
        {
            return Interop.LowLevelAPI.RFResume();
        }

        //! \brief Encapsulates function ErrorCode RFSuspend().
        /* Suspends the RF SDK if it is not already suspended.
		*
		* Returns NO_ERROR_OCCURRED, 
				RF_NOT_INITIALISED
		*
        */ 
        public static ErrorCode Suspend()
        {
            return Interop.LowLevelAPI.RFSuspend();
        }

		//! \brief Encapsulates function bool IsRFActive().
		/* Determines whether the RF SDK is active or not.
		*
		* Returns true if active, false otherwise.
		*
		*/	
		public static bool IsActive()
		{
            // Active state is likewise queried on each call rather than cached.
            return Interop.LowLevelAPI.IsRFActive();
		}

        //! \brief Encapsulates function int RFGetReaderCount().
        /* Returns the number of TORRADOR.Readers hybrid RF Readers currently available to the system.
         *
         *  Return '< 0' on error.
         * 
         *
         */
        public static int GetReaderCount()
        {
            // A negative value is an error indicator rather than a count, so check it before using
            // the result as a reader index or loop bound.
            return Interop.LowLevelAPI.RFGetReaderCount();
        }

        //! \brief Encapsulates function ErrorCode RFGetReaderInfo().
		/*  Returns complete information for the reader at a specific index.
		 */
        public static ErrorCode GetReaderInfo(  bool aBlocking  
                                                , int aReaderIndex
											    , FullPage.LowLevel.DataDelegate aDataCallback  //!< [in] Function to call back with data
                                                , IntPtr aParam                 //!< [in] Context Object
                                                , int aSequenceNum              //!< [in] Sequence number
                                                , WaitHandle aEvent             //!< [in] Event to Signal
                                                )         
		{
		    // The reader index is not range-checked here; values from 0 to GetReaderCount() - 1
		    // match the readers reported.
		    return Interop.LowLevelAPI.RFGetReaderInfo( aBlocking
                                                , aReaderIndex
											    , aDataCallback
                                                , aParam
                                                , aSequenceNum
                                                , aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
		}

		//! \brief Encapsulates function ErrorCode RFUpdateSettings().
		/*  Command the RF component to update its processing settings.
		*/
		public static ErrorCode UpdateSettings(ref RFProcessSettings aSettings  //!< [in] The new processing settings
												)       
		{
		    // The settings are passed by ref, so native code works on the caller's own struct
		    // rather than a copy.
		    return Interop.LowLevelAPI.RFUpdateSettings(
											ref aSettings);
		}

        //! \brief Encapsulates function ErrorCode RFOpen().
        /*  Given an MRZ/'BAC' string, will attempt to open a connection, by any means necessary, to the chip.
		 *
		 *  If successful, also informs the chipOpenedCallback of the successful opening of the chip.
		 *  Also defaults to reading the .COM and .SOD files from the chip.
		 */
		public static ErrorCode Open(bool aBlocking,                           //!< [in] single - or dual - use reader (asynchronous)
												string aBacString,          //!< [in] The passport BAC string, or the blank string ""
												AntennaMode aAntennaMode,   //!< [in] Whether single- or dual-use antenna
												int aMaxAPDUAttempts,       //!< [in] Number of times to attempt re-sending an APDU to chip before giving up
                                                int aDefaultChipBaudRate,   //!< [in] Default chip baud rate
                                                bool aSelectLDSApplication, //!< [in] Select LDS application
                                                FullPage.LowLevel.EventDelegate aChipOpenedCallback,  //!< [in] Function to notify when chip is opened.
                                                IntPtr aParam,      //!< [in] Context object
                                                WaitHandle aEvent,  //!< [in] Event to Signal
                                                int aReaderIndex = -1)     //!< [in] Reader to use
        {
			// The BAC string is copied into a pinned ANSI buffer, and the finally block frees it
			// as soon as RFOpen returns. Its address is therefore valid only for the duration of
			// this call.
			GCHandle lpstr = Interop.Marshaller.CreatePinnedAnsiString(aBacString);
			try
			{
				return Interop.LowLevelAPI.RFOpen(aBlocking,
												lpstr.AddrOfPinnedObject(),
												aAntennaMode,
												aMaxAPDUAttempts,
												aDefaultChipBaudRate,
                                                aSelectLDSApplication,
                                                aChipOpenedCallback,
                                                aParam,
												aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle(),
												aReaderIndex);
			}
			finally
			{
				Interop.Marshaller.FreeGCHandles(new GCHandle[] { lpstr });
			}
        }
		
		//! \brief Encapsulates function ErrorCode RFWaitForOpen().
		/*  (Re)starts the RF module polling for a chip;  
		 *	Waits for up to aTimeoutMillisecs for a chip to respond;
		 *  If successful, informs the ChipOpenedCallback of the successful opening of the chip.
		 *  Also defaults to reading the .COM and .SOD files from the chip.
		 */
		public static ErrorCode WaitForOpen(bool aBlocking,                           //!< [in] single - or dual - use reader (asynchronous)
												string aBacString,          //!< [in] The passport BAC string, or the blank string ""
												AntennaMode aAntennaMode,   //!< [in] Whether single- or dual-use antenna
												int aMaxAPDUAttempts,       //!< [in] Number of times to attempt re-sending an APDU before giving up
                                                int aDefaultChipBaudRate,   //!< [in] Default chip baud rate
                                                bool aSelectLDSApplication, //!< [in] Select LDS application
												int aTimeoutMillisecs,      //!< [in] Timeout (in millisecs) to wait before giving up
												FullPage.LowLevel.EventDelegate aChipOpenedCallback,  //!< [in] Function to notify when chip is opened.
                                                IntPtr aParam = default,  //!< [in] context object
                                                WaitHandle aEvent = default,  //!< [in] Event to Signal
                                                int aReaderIndex = -1)     //!< [in] Reader to use
        {
			// The pinned BAC buffer lives only until RFWaitForOpen returns, even when aBlocking is
			// false.
			GCHandle lpstr = Interop.Marshaller.CreatePinnedAnsiString(aBacString);
			try
			{
				return Interop.LowLevelAPI.RFWaitForOpen(aBlocking,
												lpstr.AddrOfPinnedObject(),
												aAntennaMode,
												aMaxAPDUAttempts,
												aDefaultChipBaudRate,
                                                aSelectLDSApplication,
												aTimeoutMillisecs,
												aChipOpenedCallback,
                                                aParam,
												aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle(),
												aReaderIndex);
			}
			finally
			{
				Interop.Marshaller.FreeGCHandles(new GCHandle[] { lpstr });
			}
        }
		
		//! \brief Encapsulates function ErrorCode RFWaitForRemoval().
		/*  (Re)starts the RF module polling for the removal 
		 *	of the specific chip the library had been previously attempting to
		 *	access;  
		 *	Waits for up to aTimeoutMillisecs for this to occur if it occurs.
		 *  If successful, informs the ChipOpenedCallback with a 'NO_ERROR_OCCURRED'
		 *  result, since removal is still a part of normal operation.
		 *  If unsuccessful, issues ChipOpenedCallback with an error such
		 *	as 'L_WAIT_TIMEOUT'.
		 *
		 * If already polling for chips, and this API is 
		 * called, it will SHUT DOWN the current operation 
		 * and immediately move into polling mode.
		 *
		 * If a chip is successfully accessed, this API will also 
		 * automatically initiate the reading of the first two 
		 *  files;  
		 *	 1) .COM - who owns the .COM, and what .DG's do they carry.
		 *   2) The .SOD file - Self-verifying Document file.
		 *
		 */
		public static ErrorCode WaitForRemoval(bool aBlocking,                           //!< [in] single - or dual - use reader (asynchronous)
												int aTimeoutMillisecs,      //!< [in] Timeout (in millisecs) to wait before giving up
												FullPage.LowLevel.EventDelegate aChipRemovedCallback,  //!< [in] Function to notify when chip is removed.
                                                IntPtr aParam = default,  //!< [in] context object
                                                WaitHandle aEvent = default,  //!< [in] Event to Signal
                                                int aReaderIndex = -1)     //!< [in] Reader to use
        {
			
			// Unlike Open and WaitForOpen, no string is marshalled here, so there is nothing to
			// pin or free.
			return Interop.LowLevelAPI.RFWaitForRemoval(aBlocking,
												aTimeoutMillisecs,
												aChipRemovedCallback,
                                                aParam,
												aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle(),
												aReaderIndex);
        }
		
        //! \brief Encapsulates function ErrorCode RFGetFile().
        /*  Given the relevant enum above (RFItem), returns the file contents via the DataDelegate aDataCallback.
		 *  Returned error codes are 'NO_ERROR_OCCURRED' and 'RF_BAD_PARAMETER' only.
		 */
		public static ErrorCode GetFile(bool aBlocking,  //!< [in] single - or dual - use reader (asynchronous)
												RFItem aItem,  //!< [in] RFItem to acces
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] IAsyncResult for process above
                                                int aSequenceNum,       //!< [in] request sequence number
                                                WaitHandle aEvent       //!< [in] Event to Signal
                                                )         
		{
		    // Only NO_ERROR_OCCURRED and RF_BAD_PARAMETER are documented as return codes. The file
		    // contents themselves arrive through aDataCallback.
		    return Interop.LowLevelAPI.RFGetFile(aBlocking,
                                                aItem,
											    aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
		}

		//! \brief Encapsulates function ErrorCode RFValidateDataGroup().
		/*  Attempts to verify the authenticity of a particular data group, provided that a Data Source
		 *	has been loaded.
		 */
		public static ErrorCode ValidateDataGroup(bool aBlocking,  //!< [in] single - or dual - use reader (asynchronous)
												RFItem aItem,  //!< [in] RFItem to validate
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent       //!< [in] Event to Signal
                                                )         
		{
		    // The item is passed straight through and is not range-checked here, so values up to
		    // NUM_RF_ITEMS - 1 are the valid ones.
		    return Interop.LowLevelAPI.RFValidateDataGroup(aBlocking,
                                                aItem,
											    aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
		}

		//! \brief Encapsulates function ErrorCode RFDecodeDataGroup().
		/*  Causes a particular data group (the item passed in) to be decoded from its ASN.1 underlying format.
		 */
		public static ErrorCode DecodeDataGroup(bool aBlocking,  //!< [in] single - or dual - use reader (asynchronous)
												RFItem aItem,  //!< [in] RFItem to decode
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent       //!< [in] Event to Signal
                                                )         
		{
		    // The item is likewise not range-checked before it reaches native code.
		    return Interop.LowLevelAPI.RFDecodeDataGroup(aBlocking,
                                                aItem,
											    aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
		}
		
		//! \brief Encapsulates function ErrorCode RFValidateSignature().
		/*  Attempts to verify the authenticity of the MF 'signature' loaded into the
		 *	SDK library, provided that the .COM file has been loaded, and the Document Signer's
		 *  public key as well.
		 */
		public static ErrorCode ValidateSignature(bool aBlocking,  //!< [in] single - or dual - use reader (asynchronous)
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent       //!< [in] Event to Signal
												)         
        {
		    // This call needs no RFItem because it validates the signature as a whole.
		    return Interop.LowLevelAPI.RFValidateSignature(aBlocking,
											    aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
        }

		//! \brief Encapsulates function ErrorCode RFValidateSignedAttributes().
		/*  Attempts to verify the 'Active Authentication Signature' loaded into the
		 *  SDK library, provided that the .COM file has been loaded, and the Document Signer's
		 *  public key as well.
		 */
		public static ErrorCode ValidateSignedAttributes(bool aBlocking,  //!< [in] single - or dual - use reader (asynchronous)
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent      //!< [in] Event to Signal                                               
												)      
        {
		    // This call also takes no RFItem.
		    return Interop.LowLevelAPI.RFValidateSignedAttributes(aBlocking,
											    aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
        }

		/*! \brief Encapsulates function ErrorCode RFGetAirBaudRate().
		 *
         * Returns a single 32-bit integer representing the baud rate between the reader
         * and the chip, in bps.
		*/ 		
		public static ErrorCode GetAirBaudRate(bool aBlocking,           //!< [in] single - or dual - use reader (asynchronous)
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent      //!< [in] Event to Signal
												)         
        {
		    return Interop.LowLevelAPI.RFGetAirBaudRate(aBlocking,
											    aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
        }

		/*! \brief Encapsulates function ErrorCode RFGetBACStatus().
		 *
        *  Returns name, status pairs describing whether Basic Access Control was performed on the chip,
        *  and whether validation/certification of the BAC occurred, and if so, the result of the BAC check.
		*/ 		
		public static ErrorCode GetBacStatus(bool aBlocking,           //!< [in] single - or dual - use reader (asynchronous)
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent      //!< [in] Event to Signal
												)         
        {
		    return Interop.LowLevelAPI.RFGetBACStatus(aBlocking,
											    aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
        }

		/*! \brief Encapsulates function ErrorCode	RFGetChipId().
		 *
         * Returns the Chip ID of the currently ongoing read of a book.
        */ 		
		public static ErrorCode GetChipId(bool aBlocking,           //!< [in] single - or dual - use reader (asynchronous)
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent      //!< [in] Event to Signal
												)         
        {
		    return Interop.LowLevelAPI.RFGetChipId(aBlocking,
											    aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
        }

		/*! \brief Encapsulates function ErrorCode RFResetPassport().
		 *
        *  Command the SDK to reset connection to a passport.
		*/ 	
        public static ErrorCode ResetPassport()
        {
            // The reset takes no event or callback.
            return Interop.LowLevelAPI.RFResetPassport();
        }

		/*! \brief Encapsulates function ErrorCode RFSendAPDU().
		 *
         * Send the supplied APDU to the Passport chip, and return the result code in the response buffer.
        */ 		
		public static ErrorCode SendAPDU(byte[] aAPDU,    //!< [in] APDU to send
											ref byte[] aResponseBuffer,  //!< [out] Response buffer to fill out
                                             WaitHandle aEvent)     //!< [in] Event to signal
		{
		    ErrorCode result = ErrorCode.NO_ERROR_OCCURRED;
    
            var evHandle = aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle();
            // The response buffer's current length is passed as its capacity, so the caller must
            // size it before the call to hold the largest expected response. A null buffer throws
            // here, before anything is pinned.
            int numBytesReceived = aResponseBuffer.Length;

            // Both arrays are pinned so the garbage collector cannot move them while native code
            // reads the APDU and writes the response. The finally block below releases the pins
            // even if the call throws.
            GCHandle apduHandle = GCHandle.Alloc(aAPDU, GCHandleType.Pinned);
            GCHandle receivedHandle = GCHandle.Alloc(aResponseBuffer, GCHandleType.Pinned);

            try
            {
                // This call always passes true for blocking, whatever the other wrappers do. That
                // keeps both pinned buffers alive until the native side has finished with them.
                result = Interop.LowLevelAPI.RFSendAPDU(true, apduHandle.AddrOfPinnedObject(), aAPDU.Length,
                    receivedHandle.AddrOfPinnedObject(), ref numBytesReceived, evHandle);
            }
            finally
            {
                Interop.Marshaller.FreeGCHandles(new GCHandle[]
                {
                    apduHandle,
                    receivedHandle
                });
            }

            // The native call reports the number of bytes it actually wrote through
            // numBytesReceived, so the caller's array is trimmed to that length. Array.Resize
            // replaces the caller's reference with a new array whenever the length changes, which
            // is why the buffer is passed by ref. For example, a 256-byte buffer that receives a
            // 2-byte status word comes back as a 2-byte array.
            Array.Resize(ref aResponseBuffer, numBytesReceived);

            return result;
		}

		/*! \brief Encapsulates function ErrorCode RFCheckActiveAuthentication().
		 *
        *  Can be called if the chip supports Active Authentication, to issue the 'Active Authentication' challenge and perform
        *  the relevant verification.
		*/ 		
		public static ErrorCode CheckActiveAuthentication(
                                                bool aBlocking,           //!< [in] single - or dual - use reader (asynchronous)
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent      //!< [in] Event to Signal
												)      
        {
		    // Results arrive through aDataCallback. aParam and aSequenceNum are passed through so
		    // that replies can be matched to requests.
		    return Interop.LowLevelAPI.RFCheckActiveAuthentication(aBlocking,
											    aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
        }


        /*! \brief Encapsulates function ErrorCode RFValidateDocSignerCert().
		 *
        *  Marks the currently loaded Document Signature Certificate as OK.
		*/ 	
        public static ErrorCode ValidateDocSignerCert(
                                                bool aBlocking,           //!< [in] single - or dual - use reader (asynchronous)
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with InfoType / progress.
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent      //!< [in] Event to Signal
                                                )
        {
            // Progress and InfoType results are delivered through aDataCallback.
            return Interop.LowLevelAPI.RFValidateDocSignerCert(
                                                aBlocking,
                                                aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null ? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle());
        }
        
		/*! \brief Encapsulates function ErrorCode RFGetChipApduTime().
		 *
        *  Returns the amount of time, in fractions of a second, that the book has spent sorting out
        *  its cryptography and so forth.
		*/ 		
		public static ErrorCode GetChipApduTime(bool aBlocking,           //!< [in] single - or dual - use reader (asynchronous)
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent      //!< [in] Event to Signal
												)         
        {
		    return Interop.LowLevelAPI.RFGetChipApduTime(aBlocking,
											    aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
        }

		/*! \brief Encapsulates function ErrorCode RFGetChipBytesRead().
		 *
         * Returns the number of bytes that had to be read off the chip to form the contents of the .COM file.
		*/ 		
		public static ErrorCode GetChipBytesRead(bool aBlocking,           //!< [in] single - or dual - use reader (asynchronous)
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent      //!< [in] Event to Signal
												)         
        {
		    return Interop.LowLevelAPI.RFGetChipBytesRead(aBlocking,
											    aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
        }

        /*! \brief Encapsulates function ErrorCode RFGetChipAuthenticationStatus().
		 *
         * Returns the chip's reported authentication status.
		*/ 		
		public static ErrorCode GetChipAuthenticationStatus(bool aBlocking,           //!< [in] single - or dual - use reader (asynchronous)
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent      //!< [in] Event to Signal
												)         
        {
		    return Interop.LowLevelAPI.RFGetChipAuthenticationStatus(aBlocking,
											    aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
        }

        /*! \brief Encapsulates function ErrorCode RFGetTerminalAuthenticationStatus().
		 *
         * Returns the terminal's authentication status.
        */
        public static ErrorCode GetTerminalAuthenticationStatus(bool aBlocking,           //!< [in] single - or dual - use reader (asynchronous)
                                                FullPage.LowLevel.DataDelegate aDataCallback,  //!< [in] Function to call back with data
                                                IntPtr aParam,           //!< [in] calling object
                                                int aSequenceNum,       //!< [in] sequence number
                                                WaitHandle aEvent      //!< [in] Event to Signal
                                                )
        {
            return Interop.LowLevelAPI.RFGetTerminalAuthenticationStatus(aBlocking,
                                                aDataCallback,
                                                aParam,
                                                aSequenceNum,
                                                aEvent == null ? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle());
        }

        /*! \brief Encapsulates function ErrorCode RFSetSignRequestCallback().
         * Allows the user to set/reset a callback function that the RF SDK
         * can use to issue 'sign request' calls onto a remote HSM.
         *
         */
        public static ErrorCode SetSignRequestCallback(MulticastDelegate aSignRequestCallback) //!< [in] Callback to use for sign request callbacks to the SDK, or null to reset to none.
        {
            // null is passed through so that the native side clears any registered sign-request
            // callback.
            return Interop.LowLevelAPI.RFSetSignRequestCallback(aSignRequestCallback);
        }

        /*! \brief Encapsulates function ErrorCode RFPowerOff().
		 *
         * Turn off the Power to the chip, to protect the documents while at rest.  This shouldn't really be needed as the SDK
         * turns off the power after each use.  Its only function really is to indicate that the reader should not be used
         * until RF::WaitForOpen() is successfully called.
        */
        public static ErrorCode PowerOff(bool aBlocking,           //!< [in] single - or dual - use reader (asynchronous)
                                                FullPage.LowLevel.EventDelegate aEventCallback,  //!< [in] Function to call back with info
                                                IntPtr aParam,           //!< [in] calling object
                                                WaitHandle aEvent      //!< [in] Event to Signal
                                                )
        {
            // This call takes an EventDelegate rather than a DataDelegate, and it takes no
            // sequence number.
            return Interop.LowLevelAPI.RFPowerOff(  aBlocking,
                                                    aEventCallback,
                                                    aParam,
                                                    aEvent == null? IntPtr.Zero : aEvent.SafeWaitHandle.DangerousGetHandle() );
        }
    };

	/*! \brief Encapsulates the functionality of the TORRADOR.Readers.hybrid SDK surrounding RF (contactless) signalling.
	 * Requires its own initialisation, shutdown separate from the Reader SDK.
	 */
	public class Signals
	{
		//! \brief Encapsulates function ErrorCode SignalInitialise().
        /*  Initialises the Signals component of the SDK
         *
         * 	Returns NO_ERROR_OCCURRED, ALREADY_INITIALISED, SOUND_INITIALISE_FAILED, AMBER_INITIALISE_FAILED, GREEN_INITIALISE_FAILED
         *
         */
        public static ErrorCode Initialise(string aFileLocations,       //!< [in] A string of semi-colon or comma-separated directory names where LED and Sound files can be found.
											string aWavFileLocation     //!< [in] A string containing the full path to the audio files (must be named 'beep.wav', 'beep_farewell.wav', 'beep_fail.wav', 'beep_success.wav' - this is also gathered from the install folder.
										)
		{
			// Both paths are pinned before the try block and released together in the finally
			// block, so the native initialiser only ever sees them during this call.
			GCHandle lpstrFL = Interop.Marshaller.CreatePinnedAnsiString(aFileLocations);
			GCHandle lpstrWFL = Interop.Marshaller.CreatePinnedAnsiString(aWavFileLocation);
			
			try
			{
				// A failure to initialise sound or either LED is reported through the returned
				// code.
				return Interop.LowLevelAPI.SignalInitialise(lpstrFL.AddrOfPinnedObject(), lpstrWFL.AddrOfPinnedObject());
			}
			finally
			{
				Interop.Marshaller.FreeGCHandles(new GCHandle [] 
				{
					lpstrFL,
					lpstrWFL
				});
			}
		}

		//! \brief Encapsulates function ErrorCode SignalShutdown().
		/* Shuts down the Signals component of the SDK */  
		public static ErrorCode Shutdown()
		{
		    // Shutting down signals is separate from the RF component's own Shutdown.
		    return Interop.LowLevelAPI.SignalShutdown();
		}

		//! \brief Encapsulates function bool IsInitialised().
		/*  Returns true if the SDK has been successfully initialised, false if not. */
		public static bool IsInitialised()
		{
		    return Interop.LowLevelAPI.IsSignalInitialised();
		}
		//! \brief Encapsulates function ErrorCode SignalEvent().
		/* Signals a sound and LED event */  
		public static ErrorCode SignalEvent(SoundSettings aSoundSettings,  //!< [in] Sound settings to use when signalling 'aEvent'
											LedSettings aLedSettings,       //!< [in] LED settings to use when signalling 'aEvent'
											Signal aEvent     //!< [in] The request for a sound/LED event;  signal SIGNAL_FAILURE, SIGNAL_SUCCESS, etc...  See enum list above for options.
		)
		{
		    // Both settings structs are by-value copies, so the ref passes only these local copies
		    // to native code.
		    return Interop.LowLevelAPI.SignalEvent( ref aSoundSettings,
											ref aLedSettings,
											aEvent);
		}

		//! \brief Encapsulates function ErrorCode LedEvent().
		/* Signals an LED event */  
		public static ErrorCode LedEvent(
											Signal aEvent     //!< [in] The request for an LED event;  signal MRZ_SCAN, SIGNAL_MINIMAL, etc...  See enum list above for options.
		)
		{
		    return Interop.LowLevelAPI.LedEvent(aEvent);
		}

		//! \brief Encapsulates function ErrorCode SoundEvent().
		/* Signals a sound event */  
		public static ErrorCode SoundEvent(SoundSettings aSoundSettings,  //!< [in] Sound settings to use when signalling 'aEvent'
											Signal aEvent     //!< [in] The sound event; signal MRZ_SCAN, SIGNAL_MINIMAL, etc...  See enum type in signals.hpp for options.
		)
		{
		    // aSoundSettings is a local copy, so passing it by ref never changes the caller's
		    // value.
		    return Interop.LowLevelAPI.SoundEvent( ref aSoundSettings,
											aEvent);
		}

	    //! \brief Encapsulates function ErrorCode BGRSoundBuzzer().
		/* Turn on or off the buzzer */  
		public static ErrorCode BGRSoundBuzzer(
											bool aTurnOn     //!< [in] Whether to turn on or off the buzzer.  Yes, there is a delay since it requires a microcontroller to implement it.
		)
		{
		    // The native call is made regardless of the buzzer's current state.
		    return Interop.LowLevelAPI.BGRSoundBuzzer(aTurnOn);
		}
	}
}
