/*
 * Declares the P/Invoke binding for the native entry point that registers three authentication
 * callbacks. The delegates are passed using the Cdecl calling convention and ANSI strings.
 */
using TORRADOR.Readers.FullPage.LowLevel;
using System;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers.Interop
{
    internal class AuthenticationInterop
    {
        [DllImport("TORRADORReaderHighLevelAPI", EntryPoint = "TORRADORReader_SetAuthenticationCallbacks", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern ErrorCode SetAuthenticationCallbacks(MulticastDelegate aImageCallback, MulticastDelegate aResultCallback, MulticastDelegate aImageCallbackEx);
    }
}
