using System;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers.QA.Interop
{
	/// <summary>
	/// Struct to hold the codeline containers. It holds a codeline number with a pointer to a container
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	struct MRZCodelineData
	{
		/// <summary>
		/// Sequential layout, so these fields must match the native order: a 32-bit number and then
		/// a pointer-sized field.
		/// </summary>
		public Int32 puCodelineNum;
		/// <summary>
		/// Pointer size depends on the process bitness, so the struct size is 8 bytes in 32-bit and
		/// 16 bytes in 64-bit processes.
		/// </summary>
		public IntPtr puData;	
	}
}
