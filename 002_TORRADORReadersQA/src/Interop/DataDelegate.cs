using System;
using System.Runtime.InteropServices;
using TORRADOR.Readers.QA.FullPage;

namespace TORRADOR.Readers.QA.Interop
{
    /// <summary>
    /// Delegate for data set in image callback
    /// </summary>
    /// <param name="aParam"></param>
    /// <param name="aDataType"></param>
    /// <param name="aDataLen"></param>
    /// <param name="aDataPtr"></param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DataDelegate(IntPtr aParam, DataType aDataType, Int32 aDataLen, IntPtr aDataPtr);
}
