/*
 * Native-side signatures of the reader callbacks, each Cdecl and each starting with an IntPtr
 * aParam of the same type as the aParam given to HighLevelAPI.Initialise. Native code calls these
 * shapes, and a wrapper method converts their pointers and lengths into the arguments of the
 * matching FullPage delegates.
 */
using System;
using System.Runtime.InteropServices;
using TORRADOR.Readers.FullPage;
using static TORRADOR.Readers.Modules.RF;

namespace TORRADOR.Readers.Interop
{
    // Native shapes of the reader callbacks; the wrapper's trampolines convert them to the
    // caller-facing delegates of FullPage.

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DataDelegate(IntPtr aParam, DataType aDataType, int aDataLen, IntPtr aDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void EventDelegate(IntPtr aParam, EventCode aEventType);

    /// <summary>
    /// The three codeline lines arrive as raw pointers rather than marshalled strings, unlike the
    /// ref string parameters of FullPage.MrzCorrectionDelegate.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void MrzCorrectionDelegate(IntPtr aParam, IntPtr aMrzLine1, IntPtr aMrzLine2, IntPtr aMrzLine3, Int32 aLineCount);

    /// <summary>
    /// Carries aSequenceNum in addition to the parameters of FullPage.RFPasswordDelegate.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool RFPasswordDelegate(
        IntPtr aParam,
        Int32 aSequenceNum,
        ref RFAccessControlPasswords aPasswordsInOut,
        AllowedPasswordMethods aAllowedPasswordMethods,
        ref AccessControlPasswordMethod aPasswordMethodOut,
        ref bool aChipRemovedFromFieldOut);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool SkipPluginDelegate(IntPtr aParam, String aPluginName);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void AuthenticationImageDelegate(IntPtr aParam, Authentication.DataType aDataType, IntPtr aSnippet1, uint aSnippet1Length, string aThresh1, IntPtr aSnippet2, uint aSnippet2Length, string aThresh2);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void AuthenticationResultDelegate(IntPtr aParam, Authentication.Result aResultType, string aResult);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void AuthenticationImageDelegateEx(IntPtr aParam, IntPtr aImage, uint aImageLength, string aProcessName, string aItemName, Authentication.AuthRect aImageRect, Authentication.AuthLightSource aLightSource);
}
