/*
 * Numbers the QA library's exception error codes, starting at 0x10001 and counting up by one per
 * member.
 */
using System;

namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Exception error codes
	/// </summary>
	public enum QAErrorCode
	{
		/// <summary>
		/// Only this member has an explicit value, and each later one is the previous plus one. The
		/// trailing comments therefore hold only while no member is inserted, removed or reordered.
		/// For example, ERROR_UNKNOWN_DATA_TYPE_REQUESTED is seventeen places on, giving 0x10012.
		/// </summary>
		ERROR_UNKNOWN_ERROR_CODE = 0x10001,
		ERROR_CALLING_FUNCTION_IN_BLOCKING_MODE,     // = 0x10002
		ERROR_CALLING_FUNCTION_IN_NONBLOCKING_MODE,  // = 0x10003
        ERROR_INITIALISING_MSXML,                    // = 0x10004
        ERROR_DOC_TYPE_NOT_FOUND,                    // = 0x10005
        ERROR_LOADING_DOC_TYPE_TOO_MANY_CODELINES,   // = 0x10006
        ERROR_LOADING_DOC_TYPE,                      // = 0x10007
        ERROR_LOADING_DOC_TYPE_UNKNOWN_ELEMENT,      // = 0x10008
        ERROR_LOADING_DOC_TYPE_UNKNOWN_FILE_FORMAT,  // = 0x10009
        INVALID_VALIDATION_PARAMS,                   // = 0x1000A
        ERROR_GETTING_RFID_DATA,                     // = 0x1000B
        ERROR_UNABLE_TO_QA_RFID_DATA_TYPE,           // = 0x1000C
        ERROR_DOC_TYPE_VALIDATION_ROUTINE_ERROR,     // = 0x1000D
        ERROR_QA_RESULT_SET_AT_INCORRECT_TIME,       // = 0x1000E
        ERROR_QA_DOC_CALLED_BEFORE_DOC_PLACED_ON_WINDOW,// = 0x1000F
        ERROR_LIST_DATA_REQUESTED_WITHOUT_INDEX,    // = 0x10010
        ERROR_NON_LIST_DATA_REQUESTED_WITH_INDEX,   // = 0x10011
        ERROR_UNKNOWN_DATA_TYPE_REQUESTED,          // = 0x10012
	}
}
