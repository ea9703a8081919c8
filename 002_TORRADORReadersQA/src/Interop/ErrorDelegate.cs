using System;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers.QA.Interop
{
	/// <summary>
	/// Delegate for error callback
	/// </summary>
	/// <param name="aErrorCode"></param>
	/// <param name="aErrorMsg"></param>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void ErrorDelegate(ErrorCode aErrorCode, [MarshalAs(UnmanagedType.LPStr)] string aErrorMsg);
}
