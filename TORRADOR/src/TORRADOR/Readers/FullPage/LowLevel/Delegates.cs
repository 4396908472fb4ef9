using System;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers.FullPage.LowLevel
{
    /// <summary>
    /// Native data callback of the module calls: aDataLen bytes at aDataPtr in aDataType format.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DataDelegate(IntPtr aParam, int aSequenceNum, DataFormat aDataType, int aDataLen, IntPtr aDataPtr);

    /// <summary>
    /// Native notification of the module calls (document found or removed, chip opened or
    /// removed), with the result of the operation.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void EventDelegate(IntPtr aParam, ErrorCode aResult);

    /// <summary>
    /// Asks whether the document found at aDocPosition is placed well enough to be read.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate bool ValidateDocPositionDelegate(IntPtr aParam, ref Box aDocPosition);

    /// <summary>
    /// Receives the basic access control string made from the codeline to open a chip.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void BacDelegate(IntPtr aParam, string aBacString);

    /// <summary>
    /// Asks whether the named plugin is skipped.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate bool SkipPluginDelegate(IntPtr aParam, string aPluginName);
}
