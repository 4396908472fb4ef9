using System;
using TORRADOR.Readers.Interop;
using static TORRADOR.Readers.Modules.RF;
using System.Runtime.InteropServices;
using System.Text;

namespace TORRADOR.Readers.FullPage
{
    public partial class Reader
    {
        #region Internal callbacks

        /// <summary>
        /// These static delegate instances are the only ones ever handed to native code; keeping
        /// them in static fields stops the garbage collector from collecting a delegate while
        /// native code still holds its function pointer.
        /// </summary>
        static Interop.DataDelegate internalDataCallback = new Interop.DataDelegate(MarshalledDataCallback);
        static Interop.EventDelegate internalEventCallback = new Interop.EventDelegate(MarshalledEventCallback);
        static ErrorDelegate internalErrorCallback = new ErrorDelegate(MarshalledErrorCallback);
        static WarningDelegate internalWarningCallback = new WarningDelegate(MarshalledWarningCallback);
        static CertificateDelegate internalCertificateCallback = new CertificateDelegate(MarshalledCertificateCallback);
        static Interop.MrzCorrectionDelegate internalMrzCorrectionCallback = new Interop.MrzCorrectionDelegate(MarshalledMrzCorrectionCallback);
        static SignRequestDelegate internalSignRequestCallback = new SignRequestDelegate(MarshalledSignRequestCallback);
        static Interop.RFPasswordDelegate internalRFPasswordCallback = new Interop.RFPasswordDelegate(MarshalledRFPasswordCallback);
        static Interop.SkipPluginDelegate internalSkipPluginCallback = new Interop.SkipPluginDelegate(MarshalledSkipPluginCallback);


        /// <summary>
        /// The real* fields hold the caller's delegates; each internal trampoline forwards to its
        /// real* field and does nothing when that field is null.
        /// </summary>
        static DataDelegate realDataCallback = null;
        static EventDelegate realEventCallback = null;
        static ErrorDelegate realErrorCallback = null;
        static WarningDelegate realWarningCallback = null;
        static CertificateDelegate realCertificateCallback = null;
        static MrzCorrectionDelegate realMrzCorrectionCallback = null;
        static SignRequestDelegate realSignRequestCallback = null;
        static RFPasswordDelegate realRFPasswordCallback = null;
        static SkipPluginDelegate realSkipPluginCallback = null;

        /// <summary>
        /// Replaces the data, event, error, certificate and MRZ-correction targets, and always
        /// clears the skip-plugin target, so InitialiseSkipPlugin must be called again after each
        /// Initialise.
        /// </summary>
        static void SetInternalCallbacks(
            DataDelegate aDataCallback, 
            EventDelegate aEventCallback, 
            ErrorDelegate aErrorCallback, 
            CertificateDelegate aCertificateCallback,
            MrzCorrectionDelegate aMrzCorrectionCallback)
        {
            realDataCallback = aDataCallback;
            realEventCallback = aEventCallback;
            realErrorCallback = aErrorCallback;
            realCertificateCallback = aCertificateCallback;
            realMrzCorrectionCallback = aMrzCorrectionCallback;
            realSkipPluginCallback = null;
        }

        /// <summary>
        /// Sets the C# callback delegates passed as input arguments to the TORRADOR.Readers.Interop callback delegates
        /// </summary>
        /// <param name="dataCallback"></param>
        /// <param name="eventCallback"></param>
        /// <param name="errorCallback"></param>
        /// <param name="certificateCallback"></param>
        static void SetDelegateCallbacks(
            ref MulticastDelegate dataCallback, 
            ref MulticastDelegate eventCallback, 
            ref MulticastDelegate errorCallback, 
            ref MulticastDelegate certificateCallback,
            ref MulticastDelegate mrzCorrectionCallback)
        {
            // A native slot is filled only when a matching caller delegate exists; otherwise it
            // stays null, so native code gets no callback for that kind rather than a trampoline
            // that does nothing.
            if (realDataCallback != null)
                dataCallback = internalDataCallback;

            if (realEventCallback != null)
                eventCallback = internalEventCallback;

            if (realErrorCallback != null)
                errorCallback = internalErrorCallback;

            if (realCertificateCallback != null)
                certificateCallback = internalCertificateCallback;

            if (realMrzCorrectionCallback != null)
                mrzCorrectionCallback = internalMrzCorrectionCallback;
        }

        /// <summary>
        /// Checks that the enum counts of the C++ and C# implementations match
        /// </summary>
        private static ErrorCode VerifyEnumCounts()
        {
            // Make sure that:
            // Both the C++ and C# implementation have the same number of ErrorCode items
            // Both the C++ and C# implementation have the same number of DataType items
            // Both the C++ and C# implementation have the same number of EventCode items
            ErrorCode errorCode = ErrorCode.NO_ERROR_OCCURRED;

            // The error code and data type counts are compared against a fixed 199, while the
            // event code count is taken from the managed enum, so adding an ErrorCode or DataType
            // member needs this number checked as well.
            if (!Marshaller.CheckEnumCount(HighLevelAPI.GetErrorCodeCount(), 199, "ErrorCode") ||
                !Marshaller.CheckEnumCount(HighLevelAPI.GetEventCodeCount(), Enum.GetValues(typeof(EventCode)).Length, "EventCode") ||
                !Marshaller.CheckEnumCount(HighLevelAPI.GetDataTypeCount(), 199, "DataTypeCode"))
            {
                // A mismatch is reported only through the return value; initialisation has already
                // happened by this point and is not undone.
                errorCode = ErrorCode.ERROR_MISMATCH_IN_AN_ENUM;
            }

            return errorCode;
        }

        /// <summary>
        /// Initialises TORRADOR.Readers.FullPage.Reader()
        /// </summary>
        /// <param name="aDataCallback">C# callback delegate to return data received from the device</param>
        /// <param name="aEventCallback">C# callback delegate to return event information received from the device</param>
        /// <param name="aErrorCallback">C# callback delegate to return error codes received from the device</param>
        /// <param name="aCertificateCallback">C# callback delegate to return EAC certificate information received from the device</param>
        /// <param name="aProcessMessages"></param>
        /// <param name="aProcessInputMessages"></param>
        /// <returns></returns>
        public static ErrorCode Initialise(
            DataDelegate aDataCallback,
            EventDelegate aEventCallback,
            ErrorDelegate aErrorCallback,
            CertificateDelegate aCertificateCallback,
            bool aProcessMessages,
            bool aProcessInputMessages)
        {
            MulticastDelegate dataCallback = null;
            MulticastDelegate eventCallback = null;
            MulticastDelegate errorCallback = null;
            MulticastDelegate certificateCallback = null;
            MulticastDelegate mrzCorrectionCallback = null;

            // Initialise never installs an MRZ-correction callback, so realMrzCorrectionCallback
            // is null afterwards and the MRZ slot passed to native code stays null.
            SetInternalCallbacks(aDataCallback, aEventCallback, aErrorCallback, aCertificateCallback, null);
            // This must run after SetInternalCallbacks, because it picks which slots to fill by
            // checking the real* fields.
            SetDelegateCallbacks(ref dataCallback, ref eventCallback, ref errorCallback, ref certificateCallback, ref mrzCorrectionCallback);

            HighLevelAPI.Initialise(dataCallback, eventCallback, errorCallback, certificateCallback, aProcessMessages, aProcessInputMessages, IntPtr.Zero);

            // The enum counts are checked only after native initialisation, since the count
            // queries go through the native API.
            return VerifyEnumCounts();
        }

        /// <summary>
        /// Shuts down the object.
        /// </summary>
        /// <returns>Returns the error code of TORRADOR.Readers.Interop.HighLevelAPI.Shutdown(). If Shutdown() is called without previously initialising 
        /// the reader the error code debugging message that pops up cannot be handled and the program will crash. So the try/catch(Exception) statement is 
        /// necessary to catch this call in its early stages and continue without error.</returns>
        public static ErrorCode Shutdown()
        {
            // Returned unchanged when the native Shutdown throws, so callers see
            // UNKNOWN_ERROR_OCCURRED in that case.
            ErrorCode val = ErrorCode.UNKNOWN_ERROR_OCCURRED;

            try
            {
                val = HighLevelAPI.Shutdown();
            }
            catch (Exception)
            {
                ; // Do nothing
            }

            // Set all callback delegates to null
            realDataCallback = null;
            // The caller delegates are cleared whether or not the native Shutdown succeeded.
            // realWarningCallback and realMrzCorrectionCallback are not touched here.
            realEventCallback = null;
            realErrorCallback = null;
            realCertificateCallback = null;
            realSignRequestCallback = null;
            realRFPasswordCallback = null;
            realSkipPluginCallback = null;

            return val;
        }

        /// <summary>
        /// Resets the object. This restores the object to its state when it was constructed
        /// </summary>
        /// <returns></returns>
        public static ErrorCode Reset()
        {
            return HighLevelAPI.Reset();
        }

        /// <summary>
        /// Returns the object initialisation state.
        /// </summary>
        /// <returns></returns>
        public static bool IsInitialised()
        {
            return HighLevelAPI.IsInitialised();
        }

        /// <summary>
        /// Gets the current state of the device.
        /// </summary>
        /// <returns></returns>
        public static ReaderState GetState()
        {
            return HighLevelAPI.GetState();
        }

        /// <summary>
        /// Sets the reader (scanner/electronic reader) to a new state.
        /// </summary>
        /// <param name="aNewState">The new state of the device</param>
        /// <param name="aForceRedetect">Forces the redetection of a document on the device</param>
        /// <returns>ERROR_CODE</returns>
        public static ErrorCode SetState(ReaderState aNewState, bool aForceRedetect)
        {
            return HighLevelAPI.SetState(aNewState, aForceRedetect);
        }

        /// <summary>
        /// Forces the scanner to read the currently inserted document.
        /// </summary>
        /// <returns>ERROR_CODE</returns>
        public static ErrorCode ForceRead()
        {
            return HighLevelAPI.ForceRead();
        }

        /// <summary>
        /// Sets the callback delegate for a request to use the signer private key for Chip Authentication
        /// </summary>
        /// <param name="aSignRequestCallback">C# callback delegate</param>
        /// <returns></returns>
        public static ErrorCode SetSignRequestCallback(SignRequestDelegate aSignRequestCallback)
        {
            // The caller delegate is stored before the trampoline is registered, so a native call
            // arriving during registration already finds its target.
            realSignRequestCallback = aSignRequestCallback;
            return HighLevelAPI.SetSignRequestCallback(internalSignRequestCallback);
        }

        /// <summary>
        /// Sets the callback delegate for a request for the list of passwords to use with Chip Authentication
        /// </summary>
        /// <param name="aRFPasswordCallback">C# callback delegate</param>
        /// <returns></returns>
        public static ErrorCode SetRFPasswordCallback(RFPasswordDelegate aRFPasswordCallback)
        {
            realRFPasswordCallback = aRFPasswordCallback;
            return HighLevelAPI.SetRFPasswordCallback(internalRFPasswordCallback);
        }

        /// <summary>
        /// Sets the callback delegate for warning messages
        /// </summary>
        /// <param name="aCallback">C# callback delegate</param>
        /// <returns></returns>
        public static ErrorCode SetWarningCallback(WarningDelegate aCallback)
        {
            // Passing null stores no target, yet the trampoline stays registered and simply does
            // nothing.
            realWarningCallback = aCallback;
            return HighLevelAPI.SetWarningCallback(internalWarningCallback);
        }

        /// <summary>
        /// Returns true if a document has been inserted.
        /// </summary>
        /// <returns></returns>
        public static bool IsDocumentOnWindow()
        {
            return HighLevelAPI.IsDocumentOnWindow();
        }

        /// <summary>
        /// Wait for document on device
        /// </summary>
        /// <param name="aTimeout"></param>
        /// <returns></returns>
        public static ErrorCode WaitForDocumentOnWindow(int aTimeout)
        {
            return HighLevelAPI.WaitForDocumentOnWindow(aTimeout);
        }

        /// <summary>
        /// Reads the document and uses the callback functions to report data/events.
        /// </summary>
        /// <returns>ERROR_CODE</returns>
        public static ErrorCode ReadDocument()
        {
            return HighLevelAPI.ReadDocument();
        }


        /// <summary>
        /// Gets data of type aDataType  
        ///   DataType.CD_SWIPE_FRONT_CODELINE 
        ///   DataType.CD_SWIPE_MSR_DATA 
        ///   DataType.CD_UHF_TAGID  
        ///   DataType.CD_UHF_MEMORY
        /// </summary>
        /// <param name="aDataType">DataType of data required.</param>
        /// <param name="aData">Container for the returned data.</param>
        /// <returns>Returned data in the aData parameter. Return ERROR_CODE.</returns>
        public static ErrorCode GetData(DataType aDataType, ref Object aData)
        {
            // Index 0 asks for the first item of that type.
            return GetData(aDataType, ref aData, 0);
        }


        /// <summary>
        /// Gets data of type aDataType
        ///   DataType.CD_SWIPE_FRONT_CODELINE
        ///   DataType.CD_SWIPE_MSR_DATA
        ///   DataType.CD_UHF_TAGID
        ///   DataType.CD_UHF_MEMORY 
        /// </summary>
        /// <param name="aDataType">DataType of data required.</param>
        /// <param name="aData">Container for the returned data.</param>
        /// <param name="aIndex">Index of the item.</param>
        /// <returns>Returned data in the aData parameter. Return ERROR_CODE.</returns>
        public static ErrorCode GetData(DataType aDataType, ref Object aData, Int32 aIndex)
        {
            ErrorCode errorCode = ErrorCode.NO_ERROR_OCCURRED;

            // The starting buffer is 500000 bytes; native code updates dataLength through the ref
            // argument, and that value is used for the next allocation.
            int dataLength = 500000;

            bool bRetry = true;
            while (bRetry)
            {
                bRetry = false;
                // A new unmanaged buffer is allocated on each pass and freed in finally, so a
                // throwing native call or marshaller does not leak it.
                IntPtr dataPtr = Marshal.AllocHGlobal(dataLength);
                try
                {
                    errorCode = HighLevelAPI.GetData(aDataType, dataPtr, ref dataLength, aIndex);

                    switch (errorCode)
                    {
                        case ErrorCode.NO_ERROR_OCCURRED:
                            // A successful call that returns zero length gives null, not an empty
                            // object.
                            aData = (dataLength > 0) ? MarshalReaderData(aDataType, dataLength, dataPtr) : null;
                            break;

                        case ErrorCode.ERROR_STRING_BUFFER_TOO_SMALL:
                            // The loop retries only on ERROR_STRING_BUFFER_TOO_SMALL, using the
                            // length native code reported. Any other error ends the loop and
                            // leaves aData unchanged.
                            bRetry = true;
                            break;
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(dataPtr);
                }
            }

            return errorCode;
        }


        /// <summary>
        /// Gets the count of items of a specific data type.
        ///   DataType.CD_SWIPE_MSR_DATA 
        ///   DataType.CD_UHF_TAGID 
        ///   DataType.CD_UHF_MEMORY (plus other read data types)
        /// </summary>
        /// <param name="aDataType">DataType of data required.</param>
        /// <param name="aItemCount">Number of data items of specified type.</param>
        /// <returns>Max items found. Return ERROR_CODE.</returns>
        public static ErrorCode GetDataCount(DataType aDataType, ref int aItemCount)
        {
            return HighLevelAPI.GetDataCount(aDataType, ref aItemCount);
        }


        /// <summary>
        /// Clears the data stored in the reader. This should be called be called before each read. The data is automatically cleared during a read.
        /// </summary>
        /// <returns></returns>
        public static ErrorCode ClearData()
        {
            return HighLevelAPI.ClearData();
        }

        /// <summary>
        /// Sets the callback delegate to skip a plugin's processing 
        /// </summary>
        /// <param name="aSkipPluginCallback">C# callback delegate</param>
        /// <returns></returns>
        public static ErrorCode InitialiseSkipPlugin(SkipPluginDelegate aSkipPluginCallback)
        {
            realSkipPluginCallback = aSkipPluginCallback;
            return HighLevelAPI.InitialiseSkipPlugin(internalSkipPluginCallback);
        }

        /// <summary>
        /// Aborts any RF communications. It should only be called in extreme circumstances where reading the document should be cancelled e.g. if the reading window is closed
        /// before the read has completed
        /// </summary>
        /// <returns></returns>
        public static ErrorCode RFAbort()
        {
            return HighLevelAPI.RFAbort();
        }
        /// <summary>
        /// Gets the position of the currently inserted document
        /// </summary>
        /// <param name="aPositionOut">Returned document position</param>
        /// <returns>Return ERROR_CODE</returns>
        public static ErrorCode GetDocumentPosition(ref Box aPositionOut)
        {
            return HighLevelAPI.GetDocumentPosition(ref aPositionOut);
        }

        /// <summary>
        /// Gets the current settings of the device
        /// </summary>
        /// <param name="aSettings">Returned settings</param>
        /// <returns></returns>
        public static ErrorCode GetSettings(out ReaderSettings aSettings)
        {
            Interop.ReaderSettings native = new Interop.ReaderSettings();
            ErrorCode errorCode;
            try
            {
                // native is passed by ref with its managed size, so the native side knows how much
                // of the structure it may fill in.
                int size = Marshal.SizeOf(native);
                errorCode = HighLevelAPI.GetSettings(ref native, ref size);
                if (errorCode == ErrorCode.NO_ERROR_OCCURRED)
                {
                    aSettings = Marshaller.ConvertReaderSettingsStruct(native);
                }
                else
                {
                    // Callers always get a non-null settings object, even on error, because of the
                    // out parameter.
                    aSettings = new ReaderSettings();
                }
            }
            catch (Exception e)
            {
                errorCode = ErrorCode.UNKNOWN_ERROR_OCCURRED;
                // The settings exception is logged through this wrapper with level 1 and mask -1,
                // meaning all bits are set.
                LogMessage(1, -1, "Reader.cs GetSettings() - ", e.Message);
                aSettings = new ReaderSettings();
            }
            return errorCode;
        }

        /// <summary>
        /// Update the settings on the device
        /// </summary>
        /// <param name="aSettings">The setting to change/update</param>
        /// <returns>Returns ERROR_CODE</returns>
        public static ErrorCode UpdateSettings(ReaderSettings aSettings)
        {
            GCHandle[] handles = null;
            // Converting the settings pins managed buffers referenced by the native struct; the
            // handles have to stay alive until the native call returns and are freed in finally.
            Interop.ReaderSettings native = Marshaller.ConvertReaderSettingsStruct(aSettings, out handles);
            try
            {
                return HighLevelAPI.UpdateSettings(ref native);
            }
            finally
            {
                Marshaller.FreeGCHandles(handles);
            }
        }

        /// <summary>
        /// This saves the current settings to the settings file (ReaderSettings.xml)
        /// </summary>
        /// <returns>Returns ERROR_CODE</returns>
        public static ErrorCode SaveSettings()
        {
            return HighLevelAPI.SaveSettings();
        }

        /// <summary>
        /// This saves the current settings to the text file
        /// </summary>
        /// <param name="aSettings">The current settings, which are to be saved</param>
        /// <param name="aPathFileName">The Path and File name of the text file, to be produced</param>
        /// <returns>Returns ERROR_CODE</returns>
        public static ErrorCode WriteTextfileSettings(ReaderSettings aSettings, ref String aPathFileName)
        {
            GCHandle[] handles = null;
            Interop.ReaderSettings native = Marshaller.ConvertReaderSettingsStruct(aSettings, out handles);
            // The path string is pinned as ANSI bytes, and its address is valid only while the
            // handle is allocated.
            GCHandle pathHandle = Marshaller.CreatePinnedAnsiString(aPathFileName);

            try
            {
                return HighLevelAPI.WriteTextfileSettings(ref native, pathHandle.AddrOfPinnedObject());
            }
            finally
            {
                Marshaller.FreeGCHandles(handles);
                Marshaller.FreeGCHandles(new GCHandle[] { pathHandle });
            }
        }

        /// <summary>
        /// Enables/disables plugins
        /// </summary>
        /// <param name="aPluginName">The name of the plugin to alter</param>
        /// <param name="aEnabled">To enable plugins 'true' done disable 'false'</param>
        /// <returns>Returns ERROR_CODE</returns>
        public static ErrorCode EnablePlugin(String aPluginName, bool aEnabled)
        {
            // The name is pinned for the length of the native call only; native code must not keep
            // the pointer afterwards.
            GCHandle pluginHandle = Marshaller.CreatePinnedAnsiString(aPluginName);

            try
            {
                return HighLevelAPI.EnablePlugin(pluginHandle.AddrOfPinnedObject(), aEnabled);
            }
            finally
            {
                Marshaller.FreeGCHandles(new GCHandle[] { pluginHandle });
            }
        }

        /// <summary>
        /// This checks whether the current plugin is enabled
        /// </summary>
        /// <param name="aPluginName">The name of the plugin to alter</param>
        /// <param name="aEnabled">If 'true' the plugin is enabled</param>
        /// <returns>Returns ERROR_CODE</returns>
        public static ErrorCode IsPluginEnabled(String aPluginName, ref bool aEnabled)
        {
            GCHandle pluginHandle = Marshaller.CreatePinnedAnsiString(aPluginName);

            try
            {
                return HighLevelAPI.IsPluginEnabled(pluginHandle.AddrOfPinnedObject(), ref aEnabled);
            }
            finally
            {
                Marshaller.FreeGCHandles(new GCHandle[] { pluginHandle });
            }
        }

        /// <summary>
        /// Return specific plugin name
        /// </summary>
        /// <param name="aPluginName">plugin name returned</param>
        /// <param name="aPluginIndex">specific index</param>
        /// <returns></returns>
        public static ErrorCode GetPluginName(ref string aPluginName, int aPluginIndex)
        {
            // The first call uses an empty builder and a length of 0 to learn the size. A single
            // retry is made with the reported length plus 1 for the terminator.
            StringBuilder pluginBuilder = new StringBuilder();
            int pluginLength = 0;
            ErrorCode errorCode = HighLevelAPI.GetPluginName(pluginBuilder, ref pluginLength, aPluginIndex);

            if (errorCode == ErrorCode.ERROR_STRING_BUFFER_TOO_SMALL)
            {
                // Setting Length pads the builder with NUL characters, which grows its capacity to
                // at least pluginLength + 1.
                pluginBuilder.Length = pluginLength + 1;
                errorCode = HighLevelAPI.GetPluginName(pluginBuilder, ref pluginLength, aPluginIndex);
            }

            if (errorCode == ErrorCode.NO_ERROR_OCCURRED)
            {
                aPluginName = pluginBuilder.ToString();
            }

            return errorCode;
        }

        /// <summary>
        /// Sets plugin order - this is the order in which plugins process captured images.
        /// For default order see C_ImageModule. The higher the number the later the plugin is called.
        /// </summary>
        public static ErrorCode SetPluginOrder(String aPluginName, int aOrder)
        {
            GCHandle pluginHandle = Marshaller.CreatePinnedAnsiString(aPluginName);

            try
            {
                return HighLevelAPI.SetPluginOrder(pluginHandle.AddrOfPinnedObject(), aOrder);
            }
            finally
            {
                Marshaller.FreeGCHandles(new GCHandle[] { pluginHandle });
            }
        }

        /// <summary>
        /// Gets the serial number of each scanner connected to this machine.
        /// </summary>
        /// <param name="aSerialNumbers"></param>
        /// <returns></returns>
        public static ErrorCode GetConnectedScanners(ref string[] aSerialNumbers)
        {
            // The serial list is limited to the 1024-character capacity; this path does not retry
            // on a too-small buffer. The result is split on ';', so a list like "A1;B2" gives two
            // entries.
            StringBuilder serialNumbers = new StringBuilder(1024);
            int lengthUsed = 0;
            int lengthReq = serialNumbers.Capacity;
            ErrorCode errorCode = HighLevelAPI.GetConnectedScanners(serialNumbers, lengthReq, ref lengthUsed);
            if (errorCode == ErrorCode.NO_ERROR_OCCURRED)
            {
                aSerialNumbers = serialNumbers.ToString().Split(';');
            }

            return errorCode;
        }

        /// <summary>
        /// Selects the current scanner to use.
        /// This must be called before initialise InitialiseDevice(). No need to call it if there is only
        /// one scanner.
        /// </summary>
        /// <param name="aSerialNumber">The scanner's serial number.</param>
        /// <returns></returns>
        public static ErrorCode SelectScanner(String aSerialNumber)
        {
            GCHandle serialHandle = Marshaller.CreatePinnedAnsiString(aSerialNumber);

            try
            {
                return HighLevelAPI.SelectScanner(serialHandle.AddrOfPinnedObject());
            }
            finally
            {
                Marshaller.FreeGCHandles(new GCHandle[] { serialHandle });
            }
        }

        /// <summary>
        /// Enables logging.
        /// </summary>
        /// <param name="aEnabled">Enables/disables logging.</param>
        /// <param name="aLogLevel">With logging 0 = no logging, 1 = errors logged, 2 = warnings logged, 3 = informational messages logged.</param>
        /// <param name="aLogMask">With logging you select what you want to log using a mask - apply the masks together to log more than one area</param>
        /// <param name="aFileName">Default file name is log.txt - you can add any other file name here - please note you will need to apply the full path and file name.</param>
        /// <returns></returns>
        public static ErrorCode EnableLogging(bool aEnabled, int aLogLevel, int aLogMask, string aFileName)
        {
            GCHandle path = Marshaller.CreatePinnedAnsiString(aFileName);

            try
            {
                return HighLevelAPI.EnableLogging(aEnabled, aLogLevel, aLogMask, path.AddrOfPinnedObject());
            }
            finally
            {
                Marshaller.FreeGCHandles(new GCHandle[] { path });
            }
        }

        /// <summary>
        /// Returns last error code from SDK. Forwards call from C_HighLevelApi::GetLastError
        /// </summary>
        /// <param name="aErrorCode"></param>
        /// <param name="aErrorMessage"></param>
        /// <returns></returns>
        public static ErrorCode GetLastError(ref ErrorCode aErrorCode, ref string aErrorMessage)
        {
            int msgLength = 0;
            int msgLength2 = 0;
            bool retry;
            ErrorCode errCode;
            do
            {
                // The first pass uses a capacity of 0 to get the required length.
                StringBuilder msgBuilder = new StringBuilder(msgLength2);
                retry = false;
                errCode = HighLevelAPI.GetLastError(ref aErrorCode, msgBuilder, ref msgLength);
                switch (errCode)
                {
                    case ErrorCode.NO_ERROR_OCCURRED:
                        aErrorMessage = msgBuilder.ToString();
                        break;
                    case ErrorCode.ERROR_STRING_BUFFER_TOO_SMALL:
                        // A retry happens only while the buffer is smaller than the reported
                        // length. If native code reports too-small again at the same length, the
                        // loop stops and returns that error, so it cannot spin forever.
                        retry = (msgLength2 < msgLength);
                        // Plus one makes room for the terminating null; for example, a
                        // 40-character message gives a 41-character builder.
                        msgLength2 = msgLength + 1;
                        break;
                    default:
                        break;
                }
            } while (retry);
            return errCode;
        }

        /// <summary>
        /// Adds a message to the log file
        /// </summary>
        /// <param name="aLevel">Log level to use for this message.</param>
        /// <param name="aMask">Mask to category this message into.</param>
        /// <param name="aLocation">Location of the message - e.g. function or source code filename.</param>
        /// <param name="aMessage">The message to write to the log.</param>
        /// <returns></returns>
        public static ErrorCode LogMessage(
            Int32 aLevel,
            Int32 aMask,
            string aLocation,
            string aMessage)
        {
            // Both strings are pinned together and freed together in finally.
            GCHandle location = Marshaller.CreatePinnedAnsiString(aLocation);
            GCHandle message = Marshaller.CreatePinnedAnsiString(aMessage);
            try
            {
                return HighLevelAPI.LogMessage(aLevel, aMask, location.AddrOfPinnedObject(), message.AddrOfPinnedObject());
            }
            finally
            {
                Marshaller.FreeGCHandles(new GCHandle[] { location, message });
            }
        }
        /// <summary>
        /// Adds a formatted message to the log file
        /// </summary>
        /// <param name="aLevel">Log level to use for this message.</param>
        /// <param name="aMask">Mask to category this message into.</param>
        /// <param name="aLocation">Location of the message - e.g. function or source code filename.</param>
        /// <param name="aFormat">Formatted message - .net format description.</param>
        /// <param name="aValues">Variables for format items in message.</param>
        /// <returns></returns>
        public static ErrorCode LogFormatted(Int32 aLevel,
            Int32 aMask,
            string aLocation,
            string aFormat,
            params object[] aValues)
        {
            // String.Format runs before anything is logged, so a bad format string throws
            // FormatException and logs nothing.
            string msg = String.Format(aFormat, aValues);
            return LogMessage(aLevel, aMask, aLocation, msg);
        }

        /// <summary>
        /// Gets a deescription for the given error code.
        /// </summary>
        /// <param name="aErrorCode"></param>
        /// <param name="aErrorMessage"></param>
        /// <returns></returns>
        public static ErrorCode GetErrorMessage(ErrorCode aErrorCode, ref string aErrorMessage)
        {
            int msgLength = 0;
            int msgLength2 = 0;
            bool retry;
            ErrorCode errCode;
            do
            {
                StringBuilder msgBuilder = new StringBuilder(msgLength2);
                retry = false;
                errCode = HighLevelAPI.GetErrorMessage(aErrorCode, msgBuilder, ref msgLength);
                switch (errCode)
                {
                    case ErrorCode.NO_ERROR_OCCURRED:
                        aErrorMessage = msgBuilder.ToString();
                        break;
                    case ErrorCode.ERROR_STRING_BUFFER_TOO_SMALL:
                        // This follows the same sizing rule as GetLastError, with one extra
                        // character for the terminator and a stop when the reported length does
                        // not grow.
                        retry = (msgLength2 < msgLength);
                        msgLength2 = msgLength + 1;
                        break;
                    default:
                        break;
                }
            } while (retry);
            return errCode;
        }

        /// <summary>
        /// The document-handling methods below call the low-level API directly and report no error
        /// code.
        /// </summary>
        public static void InsertDocument()
        {
            LowLevelAPI.InsertDocument();
        }

        public static void EjectDocument()
        {
            LowLevelAPI.EjectDocument();
        }

        public static void ClearDocumentCounter()
        {
            LowLevelAPI.ClearDocumentCounter();
        }

        public static int GetDocumentCount()
        {
            return LowLevelAPI.GetDocumentCount();
        }

        public static void DocumentProcessingComplete()
        {
            LowLevelAPI.DocumentProcessingComplete();
        }

        /// <summary>
        /// Capture image from a file
        /// </summary>
        /// <param name="aLight"></param>
        /// <param name="aImageFormat"></param>
        /// <param name="aCompression"></param>
        /// <param name="aCropWithExistingLocate"></param>
        /// <param name="aRaw"></param>
        /// <param name="aAntiGlare"></param>
        /// <returns></returns>
        public static ErrorCode CaptureImage(
            DataType aLight,
            ImageFormats aImageFormat,
            int aCompression,
            bool aCropWithExistingLocate,
            bool aRaw,
            bool aAntiGlare)
        {
            return HighLevelAPI.CaptureImage(aLight, aImageFormat, aCompression, aCropWithExistingLocate, aRaw, aAntiGlare);
        }

        /// <summary>
        /// Process file images in directory
        /// </summary>
        /// <param name="aDirectoryPath"></param>
        /// <param name="aSendDataFlag"></param>
        /// <returns></returns>
        public static ErrorCode LoadAndProcessFromScanDirectory(String aDirectoryPath, bool aSendDataFlag)
        {
            GCHandle directoryPath = Marshaller.CreatePinnedAnsiString(aDirectoryPath);

            try
            {
                return HighLevelAPI.LoadAndProcessFromScanDirectory(directoryPath.AddrOfPinnedObject(), aSendDataFlag);
            }
            finally
            {
                // The single handle is freed directly rather than through
                // Marshaller.FreeGCHandles.
                directoryPath.Free();
            }
        }


        /// <summary>
        /// These values are used only inside this class to choose a conversion in
        /// MarshalReaderData. SwipeBarcodeData, IdentifyResult, CompletionResult and the
        /// ProcessResult and VerifierResult members are never returned by GetDataMarshalType.
        /// </summary>
        private enum DataMarshalType
        {
            Unknown = 0,
            AsciiString = 1,
            Int32 = 2,
            Float = 3,
            RawImage = 4,
            BinaryData = 5,
            FingerprintData = 6,
            PluginData = 7,
            ValidationCode = 8,
            TriState = 9,
            AsciiStringBuilder = 10,
            CodelineData = 11,
            MsrData = 12,
            SwipeBarcodeData = 13,
            AAMVAData = 14,
            UHFTagID = 15,
            UHFMemoryData = 16,
            IdentifyResult = 17,
            CompletionResult = 18,
            QAMeasurements = 19,
            ProcessResultGeneral = 20,
            ProcessResultIcaoMrz = 21,
            ProcessResultIcaoMrzQA = 22,
            ProcessResultTextCompare = 23,
            ProcessResultTextZone = 24,
            ProcessResultImageCompare = 25,
            ProcessResultImageZone = 26,
            ProcessResultBarcode = 27,
            ProcessResultMagData = 28,
            ProcessResultRF = 29,
            VerifierResult = 30,
            PhotoData = 31,
            EIDASIssuingEntity = 32,
            EIDASValidityPeriod = 33,
            EIDASGeneralPlace = 34,
            EIDASPlaceOfResidence = 35,
            EDLDataGroup1Data = 36,
            InspectionData = 37,
        }

        private static DataMarshalType GetDataMarshalType(DataType aDataType)
        {
            DataMarshalType dmt;

            switch (aDataType)
            {
                case DataType.CD_CODELINE:
                    dmt = DataMarshalType.AsciiString;
                    break;

                case DataType.CD_CODELINE_DATA:
                    dmt = DataMarshalType.CodelineData;
                    break;

                case DataType.CD_CHECKSUM:
                    dmt = DataMarshalType.Int32;
                    break;

                case DataType.CD_CHECKSUMEXTENDED:
                    dmt = DataMarshalType.AsciiString;
                    break;

                case DataType.CD_IMAGEIR:
                case DataType.CD_IMAGEIRREAR:
                case DataType.CD_IMAGEVIS:
                case DataType.CD_IMAGEVISREAR:
                case DataType.CD_IMAGEVIS_OVD1:
                case DataType.CD_IMAGEVIS_OVD2:
                case DataType.CD_IMAGEPHOTO:
                case DataType.CD_IMAGEUV:
                case DataType.CD_IMAGEUVREAR:
                case DataType.CD_IMAGECOAXVIS:
                case DataType.CD_IMAGECOAXIR:
                case DataType.CD_IMAGEBARCODE:
                case DataType.CD_IMAGEBARCODEREAR:
                    dmt = DataMarshalType.RawImage;
                    break;

                case DataType.CD_SECURITYCHECK:
                    dmt = DataMarshalType.Int32;
                    break;

                case DataType.CD_SCDG1_CODELINE:
                    dmt = DataMarshalType.AsciiString;
                    break;

                case DataType.CD_SCDG1_CODELINE_DATA:
                    dmt = DataMarshalType.CodelineData;
                    break;

                case DataType.CD_SCDG1_VALIDATE:
                case DataType.CD_SCDG1_VALIDATE_EID:
                case DataType.CD_SCDG2_VALIDATE_EID:
                case DataType.CD_SCDG2_VALIDATE:
                case DataType.CD_SCDG3_VALIDATE_EID:
                case DataType.CD_SCDG3_VALIDATE:
                case DataType.CD_SCDG4_VALIDATE:
                case DataType.CD_SCDG4_VALIDATE_EID:
                case DataType.CD_SCDG5_VALIDATE:
                case DataType.CD_SCDG5_VALIDATE_EID:
                case DataType.CD_SCDG6_VALIDATE:
                case DataType.CD_SCDG6_VALIDATE_EID:
                case DataType.CD_SCDG7_VALIDATE:
                case DataType.CD_SCDG7_VALIDATE_EID:
                case DataType.CD_SCDG8_VALIDATE:
                case DataType.CD_SCDG8_VALIDATE_EID:
                case DataType.CD_SCDG9_VALIDATE:
                case DataType.CD_SCDG9_VALIDATE_EID:
                case DataType.CD_SCDG10_VALIDATE:
                case DataType.CD_SCDG10_VALIDATE_EID:
                case DataType.CD_SCDG11_VALIDATE:
                case DataType.CD_SCDG11_VALIDATE_EID:
                case DataType.CD_SCDG12_VALIDATE:
                case DataType.CD_SCDG12_VALIDATE_EID:
                case DataType.CD_SCDG13_VALIDATE:
                case DataType.CD_SCDG13_VALIDATE_EID:
                case DataType.CD_SCDG14_VALIDATE:
                case DataType.CD_SCDG14_VALIDATE_EID:
                case DataType.CD_SCDG15_VALIDATE:
                case DataType.CD_SCDG15_VALIDATE_EID:
                case DataType.CD_SCDG16_VALIDATE:
                case DataType.CD_SCDG16_VALIDATE_EID:
                case DataType.CD_SCDG17_VALIDATE_EID:
                case DataType.CD_SCDG18_VALIDATE_EID:
                case DataType.CD_SCDG19_VALIDATE_EID:
                case DataType.CD_SCDG20_VALIDATE_EID:
                case DataType.CD_SCDG21_VALIDATE_EID:
                case DataType.CD_SCDG22_VALIDATE_EID:
                case DataType.CD_SCDG1_VALIDATE_EDL:
                case DataType.CD_SCDG2_VALIDATE_EDL:
                case DataType.CD_SCDG3_VALIDATE_EDL:
                case DataType.CD_SCDG4_VALIDATE_EDL:
                case DataType.CD_SCDG5_VALIDATE_EDL:
                case DataType.CD_SCDG6_VALIDATE_EDL:
                case DataType.CD_SCDG7_VALIDATE_EDL:
                case DataType.CD_SCDG8_VALIDATE_EDL:
                case DataType.CD_SCDG9_VALIDATE_EDL:
                case DataType.CD_SCDG10_VALIDATE_EDL:
                case DataType.CD_SCDG11_VALIDATE_EDL:
                case DataType.CD_SCDG12_VALIDATE_EDL:
                case DataType.CD_SCDG13_VALIDATE_EDL:
                case DataType.CD_SCDG14_VALIDATE_EDL:
                case DataType.CD_SCSIGNEDATTRS_VALIDATE:
                case DataType.CD_SCSIGNATURE_VALIDATE:
                case DataType.CD_SCSIGNEDATTRS_VALIDATE_CARD_SECURITY_FILE:
                case DataType.CD_SCSIGNEDATTRS_VALIDATE_CHIP_SECURITY_FILE:
                case DataType.CD_SCSIGNATURE_VALIDATE_CARD_SECURITY_FILE:
                case DataType.CD_SCSIGNATURE_VALIDATE_CHIP_SECURITY_FILE:
                    dmt = DataMarshalType.ValidationCode;
                    break;

                case DataType.CD_SCAIRBAUD:
                case DataType.CD_SCCHIPID:
                    dmt = DataMarshalType.AsciiString;
                    break;

                case DataType.CD_SCDG2_PHOTO:
                case DataType.CD_SCDG6_EDL_PHOTO:
                    dmt = DataMarshalType.BinaryData;
                    break;

                case DataType.CD_SCDG3_FINGERPRINTS:
                case DataType.CD_SCDG7_EDL_FINGERPRINTS:
                    dmt = DataMarshalType.FingerprintData;
                    break;

                case DataType.CD_SCEF_COM_FILE:
                case DataType.CD_SCEF_SOD_FILE:
                case DataType.CD_SCDG1_FILE:
                case DataType.CD_SCDG1_FILE_EID:
                case DataType.CD_SCDG2_FILE_EID:
                case DataType.CD_SCDG2_FILE:
                case DataType.CD_SCDG3_FILE:
                case DataType.CD_SCDG3_FILE_EID:
                case DataType.CD_SCDG4_FILE:
                case DataType.CD_SCDG4_FILE_EID:
                case DataType.CD_SCDG5_FILE:
                case DataType.CD_SCDG5_FILE_EID:
                case DataType.CD_SCDG6_FILE:
                case DataType.CD_SCDG6_FILE_EID:
                case DataType.CD_SCDG7_FILE:
                case DataType.CD_SCDG7_FILE_EID:
                case DataType.CD_SCDG8_FILE:
                case DataType.CD_SCDG8_FILE_EID:
                case DataType.CD_SCDG9_FILE:
                case DataType.CD_SCDG9_FILE_EID:
                case DataType.CD_SCDG10_FILE:
                case DataType.CD_SCDG10_FILE_EID:
                case DataType.CD_SCDG11_FILE:
                case DataType.CD_SCDG11_FILE_EID:
                case DataType.CD_SCDG12_FILE:
                case DataType.CD_SCDG12_FILE_EID:
                case DataType.CD_SCDG13_FILE:
                case DataType.CD_SCDG13_FILE_EID:
                case DataType.CD_SCDG14_FILE:
                case DataType.CD_SCDG14_FILE_EID:
                case DataType.CD_SCDG15_FILE:
                case DataType.CD_SCDG15_FILE_EID:
                case DataType.CD_SCDG16_FILE:
                case DataType.CD_SCDG16_FILE_EID:
                case DataType.CD_SCDG17_FILE_EID:
                case DataType.CD_SCDG18_FILE_EID:
                case DataType.CD_SCDG19_FILE_EID:
                case DataType.CD_SCDG20_FILE_EID:
                case DataType.CD_SCDG21_FILE_EID:
                case DataType.CD_SCDG22_FILE_EID:
                case DataType.CD_SCEF_CVCA_FILE:
                case DataType.CD_SCDG1_FILE_EDL:
                case DataType.CD_SCDG2_FILE_EDL:
                case DataType.CD_SCDG3_FILE_EDL:
                case DataType.CD_SCDG4_FILE_EDL:
                case DataType.CD_SCDG5_FILE_EDL:
                case DataType.CD_SCDG6_FILE_EDL:
                case DataType.CD_SCDG7_FILE_EDL:
                case DataType.CD_SCDG8_FILE_EDL:
                case DataType.CD_SCDG9_FILE_EDL:
                case DataType.CD_SCDG10_FILE_EDL:
                case DataType.CD_SCDG11_FILE_EDL:
                case DataType.CD_SCDG12_FILE_EDL:
                case DataType.CD_SCDG13_FILE_EDL:
                case DataType.CD_SCDG14_FILE_EDL:
                    dmt = DataMarshalType.BinaryData;
                    break;

                case DataType.CD_SCBAC_STATUS:
                case DataType.CD_ACTIVE_AUTHENTICATION:
                case DataType.CD_SCTERMINAL_AUTHENTICATION_STATUS:
                case DataType.CD_SCCHIP_AUTHENTICATION_STATUS:
                case DataType.CD_SAC_STATUS:
                    dmt = DataMarshalType.TriState;
                    break;

                case DataType.CD_BACKEY_CORRECTION:
                    dmt = DataMarshalType.AsciiStringBuilder;
                    break;

                case DataType.CD_SCCROSSCHECK_EFCOM_EFSOD:
                case DataType.CD_VALIDATE_DOC_SIGNER_CERT:
                case DataType.CD_PASSIVE_AUTHENTICATION:
                    dmt = DataMarshalType.ValidationCode;
                    break;

                case DataType.CD_SCEF_CARD_ACCESS_FILE:
                case DataType.CD_EFCOM_DG_MAP:
                case DataType.CD_EFSOD_HASH_MAP:
                case DataType.CD_DOC_SIGNER_CERT:
                    dmt = DataMarshalType.BinaryData;
                    break;

                case DataType.CD_SWIPE_MSR_DATA:
                    dmt = DataMarshalType.MsrData;
                    break;

                case DataType.CD_AAMVA_DATA:
                case DataType.CD_SWIPE_AAMVA_DATA:
                    dmt = DataMarshalType.AAMVAData;
                    break;

                case DataType.CD_QAINFO:
                    dmt = DataMarshalType.QAMeasurements;
                    break;

                case DataType.CD_UHF_TAGID:
                    dmt = DataMarshalType.UHFTagID;
                    break;

                case DataType.CD_UHF_MEMORY:
                    dmt = DataMarshalType.UHFMemoryData;
                    break;

                case DataType.CD_READ_PROGRESS:
                    dmt = DataMarshalType.Float;
                    break;

                case DataType.CD_INSPECTION:
                    dmt = DataMarshalType.InspectionData;
                    break;

                case DataType.CD_IMAGEPHOTODATA:
                    dmt = DataMarshalType.PhotoData;
                    break;

                case DataType.CD_SCDG1_EID_DOCUMENT_TYPE:
                case DataType.CD_SCDG4_EID_GIVEN_NAMES:
                case DataType.CD_SCDG5_EID_FAMILY_NAMES:
                case DataType.CD_SCDG6_EID_NOM_DE_PLUME:
                case DataType.CD_SCDG7_EID_ACADEMIC_TITLE:
                case DataType.CD_SCDG8_EID_DATE_OF_BIRTH:
                case DataType.CD_SCDG10_EID_NATIONALITY:
                case DataType.CD_SCDG11_EID_SEX:
                case DataType.CD_SCDG13_EID_BIRTH_NAME:
                case DataType.CD_SCDG19_EID_RESIDENCE_PERMIT_1:
                case DataType.CD_SCDG20_EID_RESIDENCE_PERMIT_2:
                    dmt = DataMarshalType.AsciiString;
                    break;

                case DataType.CD_SCDG2_EID_ISSUING_ENTITY:
                    dmt = DataMarshalType.EIDASIssuingEntity;
                    break;

                case DataType.CD_SCDG3_EID_VALIDITY_PERIOD:
                    dmt = DataMarshalType.EIDASValidityPeriod;
                    break;

                case DataType.CD_SCDG9_EID_PLACE_OF_BIRTH:
                    dmt = DataMarshalType.EIDASGeneralPlace;
                    break;

                case DataType.CD_SCDG12_EID_OPTIONAL_DATA_R:
                case DataType.CD_SCDG14_EID_WRITTEN_SIGNATURE:
                case DataType.CD_SCDG18_EID_MUNICIPALITY_ID:
                case DataType.CD_SCDG21_EID_OPTIONAL_DATA_RW:
                    dmt = DataMarshalType.BinaryData;
                    break;

                case DataType.CD_SCDG17_EID_PLACE_OF_RESIDENCE:
                    dmt = DataMarshalType.EIDASPlaceOfResidence;
                    break;

                case DataType.CD_SCEF_CHIP_SECURITY_FILE:
                case DataType.CD_SCEF_CARD_SECURITY_FILE:
                    dmt = DataMarshalType.BinaryData;
                    break;

                case DataType.CD_SCDG1_EDL_DATA:
                    dmt = DataMarshalType.EDLDataGroup1Data;
                    break;

                default:
                    // Any data type not listed above whose value is at or above 0x10000000 is
                    // treated as plugin data; everything else is Unknown and ends up as a raw byte
                    // array.
                    dmt = (int)aDataType >= 0x10000000 ? DataMarshalType.PluginData : DataMarshalType.Unknown;
                    break;
            };

            return dmt;
        }

        /// <summary>
        /// Converts a native buffer into a managed object based on the data type. The struct cases
        /// read a fixed layout and ignore aDataLength, so the buffer must hold at least one whole
        /// struct.
        /// </summary>
        static object MarshalReaderData(DataType aDataType, int aDataLength, IntPtr aDataPtr)
        {
            object aData;

            switch (GetDataMarshalType(aDataType))
            {
                case DataMarshalType.AsciiString:
                    aData = Marshaller.PtrToAsciiString(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.Int32:
                    aData = Marshaller.PtrToInt32(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.Float:
                    aData = Marshaller.PtrToFloat(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.RawImage:
                    aData = Marshaller.PtrToBitmap(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.BinaryData:
                    aData = Marshaller.PtrToByteArray(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.FingerprintData:
                    aData = Marshaller.PtrToFingerprintData(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.PluginData:
                    aData = Marshaller.PtrToPluginData(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.ValidationCode:
                    aData = Marshaller.PtrToValidationCode(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.TriState:
                    aData = Marshaller.PtrToTriState(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.AsciiStringBuilder:
                    aData = Marshaller.PtrToAsciiStringBuilder(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.CodelineData:
                    aData = Marshaller.PtrToCodelineData(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.MsrData:
                    aData = Marshaller.PtrToMsrData(aDataPtr, aDataLength);
                    break;

                // Swipe barcode data is decoded with the MSR converter.
                case DataMarshalType.SwipeBarcodeData:
                    aData = Marshaller.PtrToMsrData(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.AAMVAData:
                    aData = Marshaller.PtrToAAMVAData(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.UHFTagID:
                    aData = Marshaller.PtrToUHFTagIDData(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.UHFMemoryData:
                    aData = Marshaller.PtrToUHFTagMemoryData(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.QAMeasurements:
                    aData = Marshaller.PtrToQaCodelineMeasurements(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.PhotoData:
                    aData = Marshaller.PtrToPhotoData(aDataPtr, aDataLength);
                    break;

                case DataMarshalType.EIDASIssuingEntity:
                    aData = (EIDASIssuingEntity)Marshaller.PtrToGenericStruct(aDataPtr, typeof(EIDASIssuingEntity));
                    break;

                case DataMarshalType.EIDASValidityPeriod:
                    aData = (EIDASValidityPeriod)Marshaller.PtrToGenericStruct(aDataPtr, typeof(EIDASValidityPeriod));
                    break;

                case DataMarshalType.EIDASGeneralPlace:
                    aData = (EIDASGeneralPlace)Marshaller.PtrToGenericStruct(aDataPtr, typeof(EIDASGeneralPlace));
                    break;

                case DataMarshalType.EIDASPlaceOfResidence:
                    aData = (EIDASPlaceOfResidence)Marshaller.PtrToGenericStruct(aDataPtr, typeof(EIDASPlaceOfResidence));
                    break;

                case DataMarshalType.EDLDataGroup1Data:
                    aData = (EDLDataGroup1Data)Marshaller.PtrToGenericStruct(aDataPtr, typeof(EDLDataGroup1Data));
                    break;

                case DataMarshalType.InspectionData:
                    aData = (AuthInspectionData)Marshaller.PtrToGenericStruct(aDataPtr, typeof(AuthInspectionData));
                    break;

                default:
                    // Unknown types still return their bytes, so a data type with no mapping is
                    // never lost.
                    aData = Marshaller.PtrToByteArray(aDataPtr, aDataLength);
                    break;
            }

            return aData;
        }

        /// <summary>
        /// Runs on whatever thread native code uses for the callback. When no data callback is set,
        /// the buffer is not converted at all.
        /// </summary>
        static void MarshalledDataCallback(IntPtr aParam, DataType aDataType, int aDataLen, IntPtr aDataPtr)
        {
            if (realDataCallback != null)
            {
                object aData = MarshalReaderData(aDataType, aDataLen, aDataPtr);

                realDataCallback(aDataType, aData);

                // Only AsciiStringBuilder data, which is the BAC key correction, comes back as a
                // StringBuilder, and only that kind is written back into native memory after the
                // caller has had a chance to change it.
                if (aData is StringBuilder)
                {
                    StringBuilder SData = (StringBuilder)aData;
                    // Copy string build as data back to C++ memory. Only as many bytes as the
                    // original data had are copied, so a longer edited string is cut to that length.

                    Encoding enc = Encoding.GetEncoding(1252); // Latin1
                    byte[] str = enc.GetBytes(SData.ToString());
                    Marshal.Copy(str, 0, aDataPtr, Math.Min(str.Length, aDataLen));

                    // If the string sent back is shorter than the original data, a NULL is added after it, otherwise
                    // the remaining bytes of the original data would be read as part of the string in C++.
                    if (str.Length < aDataLen)
                    {
                        // When the string exactly fills aDataLen bytes, no terminator is written.
                        Marshal.WriteByte(aDataPtr, str.Length, 0);
                    }
                }
            }
        }

        static void MarshalledEventCallback(IntPtr aParam, EventCode aEventType)
        {
            if (realEventCallback != null)
            {
                realEventCallback(aEventType);
            }
        }

        static void MarshalledErrorCallback(
            ErrorCode aErrorCode,
            string aErrorMsg
            )
        {
            if (realErrorCallback != null)
            {
                realErrorCallback(aErrorCode, aErrorMsg);
            }
        }

        static void MarshalledWarningCallback(
            WarningCode aWarningCode,
            string aWarningMsg
            )
        {
            if (realWarningCallback != null)
            {
                realWarningCallback(aWarningCode, aWarningMsg);
            }
        }

        static void MarshalledMrzCorrectionCallback(IntPtr aParam, IntPtr aMrzLine1, IntPtr aMrzLine2, IntPtr aMrzLine3, Int32 aLineCount)
        {
            if (realMrzCorrectionCallback != null)
            {
                // Lines that are not used still come in as pointers; PtrToStringAnsi turns a null
                // pointer into null.
                string lines1 = Marshal.PtrToStringAnsi(aMrzLine1);
                string lines2 = Marshal.PtrToStringAnsi(aMrzLine2);
                string lines3 = Marshal.PtrToStringAnsi(aMrzLine3);

                realMrzCorrectionCallback(ref lines1, ref lines2, ref lines3, aLineCount);

                // The edited lines are written back into the native buffers in place, so each must
                // be no longer than the buffer it came from.
                Marshaller.CopyStringToPtrAsAscii(lines1, aMrzLine1, 0);
                Marshaller.CopyStringToPtrAsAscii(lines2, aMrzLine2, 0);
                Marshaller.CopyStringToPtrAsAscii(lines3, aMrzLine3, 0);
            }
        }

        static bool MarshalledRFPasswordCallback(
            IntPtr aParam,
            Int32 aSequenceNum,
            ref RFAccessControlPasswords aPasswordsInOut,
            AllowedPasswordMethods aAllowedPasswordMethods,
            ref AccessControlPasswordMethod aPasswordMethodOut,
            ref bool aChipRemovedFromFieldOut)
        {
            // When no password callback is set, this returns false to native code.
            bool ok = false;
            if (realRFPasswordCallback != null)
            {
                ok = realRFPasswordCallback(ref aPasswordsInOut, aAllowedPasswordMethods, ref aPasswordMethodOut, ref aChipRemovedFromFieldOut);
            }

            return ok;
        }

        static bool MarshalledSkipPluginCallback(IntPtr aParam, String aPluginName)
        {
            // Without a callback, false is returned, so no plugin is skipped.
            bool ok = false;

            if (realSkipPluginCallback != null)
            {
                ok = realSkipPluginCallback(aPluginName);
            }

            return ok;
        }

        #endregion
    }
}
