using System;
using System.Runtime.InteropServices;
using static TORRADOR.Readers.Modules.RF;

namespace TORRADOR.Readers.FullPage
{
    /// <summary>
    /// Receives each item the reader delivers, already converted to a managed object.
    /// </summary>
    public delegate void DataDelegate(DataType aDataType, object aData);

    /// <summary>
    /// Receives each event the reader reports.
    /// </summary>
    public delegate void EventDelegate(EventCode aEventType);

    /// <summary>
    /// Receives each error the reader reports; native code calls it directly.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ErrorDelegate(ErrorCode aErrorCode, string aErrorMessage);

    /// <summary>
    /// Receives each warning the reader reports; native code calls it directly.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void WarningDelegate(WarningCode aWarningCode, string aWarningMessage);

    /// <summary>
    /// Lets the caller correct the codeline lines before they are parsed.
    /// </summary>
    public delegate void MrzCorrectionDelegate(ref string aMrzLine1, ref string aMrzLine2, ref string aMrzLine3, Int32 aLineCount);

    /// <summary>
    /// Asks the caller for the passwords that open a chip; returns true when they are given.
    /// Modules.RF hands it to native code directly.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate bool RFPasswordDelegate(
        ref RFAccessControlPasswords aPasswordsInOut,
        AllowedPasswordMethods aAllowedPasswordMethods,
        ref AccessControlPasswordMethod aPasswordMethodOut,
        ref bool aChipRemovedFromFieldOut);

    /// <summary>
    /// Asks the caller whether the named plugin is skipped for this document.
    /// </summary>
    public delegate bool SkipPluginDelegate(string aPluginName);

    /// <summary>
    /// Asks the caller for a certificate of aCertType: it writes at most aCertificateLength bytes
    /// to aCertificateBuffer, sets aCertificateLength to the bytes written and returns true when
    /// it supplied one.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate bool CertificateDelegate(CertType aCertType, IntPtr aCertificateBuffer, ref int aCertificateLength);

    /// <summary>
    /// Asks the caller to sign aDataLength bytes at aDataToSign: it writes at most
    /// aSignatureLength bytes to aSignatureBuffer, sets aSignatureLength and returns true when
    /// it signed.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate bool SignRequestDelegate(IntPtr aDataToSign, int aDataLength, IntPtr aSignatureBuffer, ref int aSignatureLength);
}
