/*
 * Holds the decoded codeline contents of a document as one flat, fixed-layout block that can be
 * marshalled by value to or from unmanaged memory. Sequential layout with Pack = 1 places each
 * field directly after the previous one with no padding, so field order, field types and every
 * SizeConst must match the native structure exactly, or every later field reads shifted bytes.
 */
using System;
using System.Runtime.InteropServices;
using TORRADOR.Readers.QA.Interop;

namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Struct which contains details about the codeline
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DecodedDG1Data
	{
		/// <summary>
		/// ByValTStr stores the text inline in a buffer of SizeConst characters that includes the
		/// terminator, so longer text is cut to fit.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_LENGTH)]
		public string Data;
		/// <summary>
		/// Line1, Line2 and Line3 are three fixed slots that exist whatever this count holds.
		/// </summary>
		public Int32 LineCount;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_LENGTH)]
		public string Line1;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_LENGTH)]
		public string Line2;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_LENGTH)]
		public string Line3;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH)]
		public string DocId;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH)]
		public string DocType;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH)]
		public string Surname;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH)]
		public string Forename;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH)]
		public string SecondName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH)]
		public string Forenames;
		public Date DateOfBirth; // Date of birth in yymmdd format.
		public Date ExpiryDate;  // Expiry date as yymmdd.
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH)]
		public string IssuingState;/* Issuing state as 3 char ICAO code */
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH)]
		public string Nationality; /* Nationality as 3 char ICAO code */
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH)]
		public string DocNumber;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH)]
		public string Sex; /* Sex from OCR*/
		public byte ShortSex; /* Short Sex from OCR  - not always populated depending on document type structure */
		/// <summary>
		/// With Pack = 1 this field begins at the byte right after the single-byte ShortSex, with
		/// no alignment gap.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_OPTIONAL_DATA_LENGTH)]
		public string OptionalData1;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MAX_OPTIONAL_DATA_LENGTH)]
		public string OptionalData2;
		/// <summary>
		/// ByValArray always marshals exactly MAX_CHECKDIGITDATA_COUNT elements inline, and the
		/// separate CheckDigitDataListCount field does not resize the array.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = Constants.MAX_CHECKDIGITDATA_COUNT)]
		public QACodelineCheckDigitData[] CheckDigitDataList;
		public Int32 CheckDigitDataListCount;
		public QACheckDigitResult CodelineValidationResult;
	}
}
