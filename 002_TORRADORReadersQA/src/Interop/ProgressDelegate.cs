using System;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers.QA.Interop
{
	/// <summary>
	/// Delegate for progress update
	/// </summary>
	/// <param name="aParam"></param>
	/// <param name="aProgressPercentage"></param>
	/// <returns></returns>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void ProgressDelegate(IntPtr aParam, float aProgressPercentage);
}
