using System;
using System.Runtime.InteropServices;
using TORRADOR.Readers.QA.FullPage;

namespace TORRADOR.Readers.QA.Interop
{
	/// <summary>
	/// Delegate for handling events
	/// </summary>
	/// <param name="aParam"></param>
	/// <param name="aEventType"></param>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void EventDelegate(IntPtr aParam, EventType aEventType);
}
