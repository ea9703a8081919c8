using System;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Struct to contain current matched document type
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct TravelDocType
	{
		/// <summary>
		/// puID is the calling application's own ID for the document type, as returned for
		/// TRAVEL_DOC_TYPE.
		/// </summary>
		public Int32 puID;
		[MarshalAs (UnmanagedType.BStr)]
		public string puDocName;		
	}
}
