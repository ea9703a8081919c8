/*
 * Describes decoded DG1 data as unmanaged code lays it out. Each text field is a pointer to a
 * null-terminated ANSI string, which the marshaller converts when the struct is read.
 */
using System;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers.QA.Interop
{
	/// <summary>
	/// Codeline info
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DecodedDG1Data
	{
		[MarshalAs( UnmanagedType.LPStr)]
		public string puType;
		[MarshalAs( UnmanagedType.LPStr)]
		public string puNationality;
		[MarshalAs( UnmanagedType.LPStr)]
		public string puLastName;
		[MarshalAs( UnmanagedType.LPStr)]
		public string puFirstName;
		[MarshalAs( UnmanagedType.LPStr)]
		public string puPassportNumber;
		[MarshalAs( UnmanagedType.LPStr)]
		public string puGender;
		[MarshalAs( UnmanagedType.LPStr)]
		public string puDateOfBirth;
		[MarshalAs( UnmanagedType.LPStr)]
		public string puDateOfExpiry;
		/// <summary>
		/// The marshaller does not convert this raw pointer, so reading the codelines means walking
		/// it by hand.
		/// </summary>
		public IntPtr puCodelines;
		public Int32 puNumCodelines;
		[MarshalAs( UnmanagedType.LPStr)]
		public string puMRZData;
		[MarshalAs( UnmanagedType.LPStr)]
		public string puIssuingState;
	}
}
