using System;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Struct containing the Check digit data for the current codeline
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct QACodelineCheckDigitData
	{
		/// <summary>
		/// Layout is packed to 1 and mirrors the native struct; field order and types fix the
		/// offsets.
		/// </summary>
		public QACheckDigitType	puCheckDigitType;	//A check digit is type e.g docId, DOB, ExpiryDate,OptionalData
		public Int32 puCodelineNumber;				//The codline number this check digit is for, eg. 1, 2, 3
		/// <summary>
		/// Numbering starts at 1, for example 1 to 30 on a TD3 line.
		/// </summary>
		public Int32 puCodelinePos;					//The position within the codeline i.e on a TD3 1 - 30 
		/// <summary>
		/// Compare this with puValueRead; puResult already records whether they differed.
		/// </summary>
		public char puValueExpected;				//The value expected (calculated)
		public char puValueRead;					//The value read (measured)
		public QACheckDigitResult puResult;			//The result of the check digit (valid,invalid,default,n/a)
	}
}
