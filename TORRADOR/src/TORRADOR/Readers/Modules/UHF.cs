/*
 * Thin static wrapper over the native UHF module. Each command turns optional managed arguments
 * into what LowLevelAPI expects: a null delegate stays null, a WaitHandle becomes its raw OS
 * handle or IntPtr.Zero, and a non-empty UID array is pinned so its address and length can be
 * passed. That array is unpinned once the call returns. Unlike Swipe, the caller's delegates go to
 * the native side directly with no static wrapper, so no shared state is kept here.
 */
using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.FullPage.LowLevel;
using TORRADOR.Readers.Interop;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using DataDelegate = TORRADOR.Readers.FullPage.LowLevel.DataDelegate;
using EventDelegate = TORRADOR.Readers.FullPage.LowLevel.EventDelegate;

namespace TORRADOR.Readers.Modules
{
    public class UHF
    {
        #region Enum Declerations
        /// <summary>
        /// Values 0 to 3 are passed unchanged to UHFGetMemoryBankData, so the order must match the
        /// native bank numbering.
        /// </summary>
        public enum MemoryBank
        {
            MB_RESERVED = 0,
            MB_EPC,
            MB_TID,
            MB_USER
        }
        #endregion { Enum Declerations}

        #region { Initialize, Shutdown, Status}

        public static ErrorCode Initialise(ref UHFSettings aUHFSettings)
        {
            return LowLevelAPI.UHFInitialise(ref aUHFSettings);
        }

        public static ErrorCode Shutdown()
        {
            return LowLevelAPI.UHFShutdown();
        }

        public static bool IsInitialised()
        {
            return LowLevelAPI.UHFIsInitialised();
        }
        #endregion {Initialize, Shutdown, Status}

        #region { User Available Commands}

        /// <summary>
        /// Nothing here keeps the delegates referenced after return. For a non-blocking call, the
        /// caller must hold onto them for as long as the native side may invoke them.
        /// </summary>
        public static ErrorCode GetEPC(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNumber, WaitHandle aEvent, EventDelegate aEventCallback)
        {
            MulticastDelegate dataDelegate = null;
            MulticastDelegate eventDelegate = null;

            if (aDataCallback != null)
            {
                dataDelegate = aDataCallback;
            }
            if (aEventCallback != null)
            {
                eventDelegate = aEventCallback;
            }

            IntPtr handle = IntPtr.Zero;

            if (aEvent != null)
            {
                // DangerousGetHandle takes no reference on the handle, so the WaitHandle must stay
                // open until the native side is done signalling it.
                handle = aEvent.SafeWaitHandle.DangerousGetHandle();
            }

            return LowLevelAPI.UHFGetEPC(aBlocking, dataDelegate, aParam, aSequenceNumber, handle, eventDelegate);
        }

        /// <summary>
        /// aUID is optional: null or an empty array sends IntPtr.Zero with length 0.
        /// </summary>
        public static ErrorCode GetTagID(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNumber, WaitHandle aEvent, EventDelegate aEventCallback, byte[] aUID)
        {
            MulticastDelegate dataDelegate = null;
            MulticastDelegate eventDelegate = null;

            if (aDataCallback != null)
            {
                dataDelegate = aDataCallback;
            }
            if (aEventCallback != null)
            {
                eventDelegate = aEventCallback;
            }

            IntPtr handle = IntPtr.Zero;

            if (aEvent != null)
            {
                handle = aEvent.SafeWaitHandle.DangerousGetHandle();
            }

            IntPtr inputBuffer = IntPtr.Zero;

            uint inputLength = 0;

            GCHandle inputHandle = new GCHandle();

            if (aUID != null && aUID.Length > 0)
            {
                // Pinning stops the garbage collector from moving the array while the native side
                // reads it. The address is valid only until the handle is freed after the call.
                inputHandle = GCHandle.Alloc(aUID, GCHandleType.Pinned);

                inputBuffer = inputHandle.AddrOfPinnedObject();

                inputLength = (UInt32)aUID.Length;
            }

            ErrorCode result = LowLevelAPI.UHFGetTagID(aBlocking, dataDelegate, aParam, aSequenceNumber, handle, eventDelegate, inputBuffer, inputLength);

            // A default GCHandle reports IsAllocated as false, so Free runs only on the path that
            // pinned a UID.
            if (inputHandle.IsAllocated)
            {
                inputHandle.Free();
            }

            return result;
        }

        /// <summary>
        /// aOffset and aByteCount are passed on unchecked, so any range limits come from the native
        /// side. The UID handling is the same as in GetTagID.
        /// </summary>
        public static ErrorCode GetMemoryBankData(bool aBlocking, MemoryBank aMemoryBank, UInt32 aOffset, UInt32 aByteCount, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNumber, WaitHandle aEvent, EventDelegate aEventCallback, byte[] aUID)
        {
            MulticastDelegate dataDelegate = null;
            MulticastDelegate eventDelegate = null;

            if (aDataCallback != null)
            {
                dataDelegate = aDataCallback;
            }
            if (aEventCallback != null)
            {
                eventDelegate = aEventCallback;
            }

            IntPtr handle = IntPtr.Zero;

            if (aEvent != null)
            {
                handle = aEvent.SafeWaitHandle.DangerousGetHandle();
            }

            IntPtr inputBuffer = IntPtr.Zero;

            uint inputLength = 0;

            GCHandle inputHandle = new GCHandle();

            if (aUID != null && aUID.Length > 0)
            {
                inputHandle = GCHandle.Alloc(aUID, GCHandleType.Pinned);

                inputBuffer = inputHandle.AddrOfPinnedObject();

                inputLength = (UInt32)aUID.Length;
            }

            ErrorCode result = LowLevelAPI.UHFGetMemoryBankData(aBlocking, aMemoryBank, aOffset, aByteCount, dataDelegate, aParam, aSequenceNumber, handle, eventDelegate, inputBuffer, inputLength);

            if (inputHandle.IsAllocated)
            {
                inputHandle.Free();
            }

            return result;
        }

        /// <summary>
        /// Same handle and delegate conversion as GetEPC, with no input buffer.
        /// </summary>
        public static ErrorCode GetTagsInField(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNumber, WaitHandle aEvent, EventDelegate aEventCallback)
        {
            MulticastDelegate dataDelegate = null;
            MulticastDelegate eventDelegate = null;

            if (aDataCallback != null)
            {
                dataDelegate = aDataCallback;
            }
            if (aEventCallback != null)
            {
                eventDelegate = aEventCallback;
            }

            IntPtr handle = IntPtr.Zero;

            if (aEvent != null)
            {
                handle = aEvent.SafeWaitHandle.DangerousGetHandle();
            }

            return LowLevelAPI.UHFGetTagsInField(aBlocking, dataDelegate, aParam, aSequenceNumber, handle, eventDelegate);
        }

        /// <summary>
        /// The UID buffer is passed to UHFGetMemoryFromMap before the delegates, unlike the order
        /// used in GetTagID and GetMemoryBankData.
        /// </summary>
        public static ErrorCode GetTagMemoryFromMap(bool aBlocking, byte[] aUID, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNumber, WaitHandle aEvent, EventDelegate aEventCallback)
        {
            MulticastDelegate dataDelegate = null;
            MulticastDelegate eventDelegate = null;

            if (aDataCallback != null)
            {
                dataDelegate = aDataCallback;
            }
            if (aEventCallback != null)
            {
                eventDelegate = aEventCallback;
            }

            IntPtr handle = IntPtr.Zero;

            if (aEvent != null)
            {
                handle = aEvent.SafeWaitHandle.DangerousGetHandle();
            }

            IntPtr inputBuffer = IntPtr.Zero;

            uint inputLength = 0;

            GCHandle inputHandle = new GCHandle();

            if (aUID != null && aUID.Length > 0)
            {
                inputHandle = GCHandle.Alloc(aUID, GCHandleType.Pinned);

                inputBuffer = inputHandle.AddrOfPinnedObject();

                inputLength = (UInt32)aUID.Length;
            }

            ErrorCode result = LowLevelAPI.UHFGetMemoryFromMap(aBlocking, inputBuffer, inputLength, dataDelegate, aParam, aSequenceNumber, handle, eventDelegate);

            if (inputHandle.IsAllocated)
            {
                inputHandle.Free();
            }

            return result;
        }
        #endregion {User Available Commands}
    }
}
