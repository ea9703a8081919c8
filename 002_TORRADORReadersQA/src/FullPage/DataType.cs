using System;

namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Members carry no explicit values, so each value is its position; these cross to the native
	/// library through DataDelegate, so inserting or reordering shifts every later value.
	/// </summary>
	public enum DataType
	{
		/// <summary>
		/// List data is read with a count first, then one item per index below that count; an index
		/// equal to the count is out of range.
		/// </summary>
		TRAVEL_DOC_TYPE_COUNT,	//Returns the number of document types defined in the Document type Configuration File in Int32 format
		TRAVEL_DOC_TYPE,		//Returns the calling application's ID for the matched document type in Int32 format.
								//In Blocking mode only this data type is available with SetData.
								//Extended data, such as codeline data, can be retrived using GetData with TRAVEL_DOC_TYPE_COUNT and TRAVEL_DOC_TYPE. eg:First call GetData with TRAVEL_DOC_TYPE_COUNT to retrive the number of document types matched
								// - the number of items in the list of matched documents. Next call will retrive TRAVEL_DOC_TYPE with index(0indexed) 
								//value of less than the count range. This call retrives TravelDocTypeData object.

		IMAGE_IR,				//An array of data representing the IR image in the file format specified by nImageFormat.						
        IMAGE_VIS,				//An array of data representing the Visible image in the file format specified by nImageFormat.
        IMAGE_UV,				//An array of data representing the UV image in the file format specified by nImageFormat.
        IMAGE_COAX,				//An array of data representing the Coaxial(via the microscope eyepiece) image in the file format specified by nImageFormat.
        IMAGE_COAXIR,			//An array of data representing the Coaxial IR image in the file format specified by nImageFormat.

		/// <summary>
		/// The MRZ_CODELINE_* entries after this one describe a single codeline, so they apply only
		/// to an index below this count.
		/// </summary>
		MRZ_CODELINE_COUNT,		//Returns the number of MRZ codelines in the current document.
								//Extended data, such as Codeline data, can be retrieved using GetData with MRZ_CODELINE_COUNT and 
								//MRZ_CODELINE_CHAR_COUNT | MRZ_CODELINE_TOP | MRZ_CODELINE_BOTTOM | etc. eg:
								//First call GetData with MRZ_CODELINE_COUNT to retrieve the number of MRZ codelines found.
								//Next call will retrieve codeline extended data for each of the MRZ codelines.
		MRZ_CODELINE_CHAR_COUNT,//Returns the number of Characters in the current codeline in Int32 format
		MRZ_CODELINE_TOP,		//Returns the topmost y coordinate of the current codeline in Int32 format
		MRZ_CODELINE_BOTTOM,	//Returns the bottommost y coordinate of the current codeline in Int32 format
		MRZ_CODELINE_LEFT,		//Returns the left-most x coordinate of the current codeline in Int32 format
		MRZ_CODELINE_RIGHT,		//Returns the right-most x coordinate of the current codeline in Int32 format
		MRZ_CODELINE_SKEW,		//Returns the codeline skew of the current codeline in Float format
		MRZ_CODELINE_OCR_RESULTS,//Returns the OCR results for the current codeline in String format
        MRZ_CODELINE_OCR_SCORES,//Returns the OCR confidence table for the current codeline in IntArray format (Not Currently Implemented).
		MRZ_CODELINE_AVE_STROKE_WIDTH,//Returns the average stroke width of the current codeline in Float format
		MRZ_CODELINE_BAD_CHAR_COUNT,//Returns the number of bad characters (poorly printed or damaged character) in the current codeline in Int32 format
		MRZ_CODELINE_BROKEN_CHAR_COUNT,//Returns the number of broken characters (ink splodge gone wrong) in the current codeline in Int32 format
		MRZ_CODELINE_CHAR_HEIGHT,//Returns the character height in the current codeline in Int32 format
		MRZ_CODELINE_WIDTH,		//Returns the width in the current codeline in Int32 format
		MRZ_CODELINE_MIDDLE,	//Returns the middle y coordinate of the current codeline in Int32 format
		MRZ_CODELINE_GAP_BELOW,	//Returns the distance (in pixels) between the current codeline and the codeline below it

		/// <summary>
		/// MRZ_Y_OFFSET is in pixels while MRZ_PIXEL_SIZE is in um; multiply by the pixel size to
		/// get a physical distance.
		/// </summary>
		MRZ_Y_OFFSET,			//Returns the Y offset of the ideal MRZ codeline positions, in pixels, from the top of the front cover in Int32 format
		MRZ_PIXEL_SIZE,			//Returns the pixel size, in um, used when analysing the MRZ in Int32 format
		
		MRZ_NUM_OF_SPOTS,		//Returns the minimum number of contiguous pixels required for a letter in Int32 format
		MRZ_CHECKDIGITS_VALIDATE,//Returns whether the MRZ codeline check digits and document ID's are valid against the document type definition in ValidityStatus format
	
		/// <summary>
		/// The sixteen DGn_FILE entries are consecutive, so RFID_DG1_FILE plus (n - 1) gives DGn,
		/// for example plus 4 gives RFID_DG5_FILE.
		/// </summary>
		RFID_EF_COM_FILE,		//Returns the EF_COM file in byte array format (raw eg. type 0x08 for files returned)
		RFID_EF_SOD_FILE,		//Returns the EF_SOD file in byte array format
		RFID_DG1_FILE,			//Returns the Document Group 1 file (file type 0x0B in response) in byte array format
		RFID_DG2_FILE,			//Returns the Document Group 2 file in byte array format
		RFID_DG3_FILE,			//Returns the Document Group 3 file in byte array format
		RFID_DG4_FILE,			//Returns the Document Group 4 file in byte array format
		RFID_DG5_FILE,			//Returns the Document Group 5 file in byte array format
		RFID_DG6_FILE,			//Returns the Document Group 6 file in byte array format
		RFID_DG7_FILE,			//Returns the Document Group 7 file in byte array format
		RFID_DG8_FILE,			//Returns the Document Group 8 file in byte array format
		RFID_DG9_FILE,			//Returns the Document Group 9 file in byte array format
		RFID_DG10_FILE,			//Returns the Document Group 10 file in byte array format
		RFID_DG11_FILE,			//Returns the Document Group 11 file in byte array format
		RFID_DG12_FILE,			//Returns the Document Group 12 file in byte array format
		RFID_DG13_FILE,			//Returns the Document Group 13 file in byte array format
		RFID_DG14_FILE,			//Returns the Document Group 14 file in byte array format
		RFID_DG15_FILE,			//Returns the Document Group 15 file in byte array format
		RFID_DG16_FILE,			//Returns the Document Group 16 file in byte array format

		/// <summary>
		/// The DGn_VALIDATE block is also consecutive and in the same order as the file block, so
		/// the same offset pairs a file with its check.
		/// </summary>
		RFID_DG1_VALIDATE,		//Returns whether the Document Group 1 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG2_VALIDATE,		//Returns whether the Document Group 2 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG3_VALIDATE,		//Returns whether the Document Group 3 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG4_VALIDATE,		//Returns whether the Document Group 4 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG5_VALIDATE,		//Returns whether the Document Group 5 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG6_VALIDATE,		//Returns whether the Document Group 6 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG7_VALIDATE,		//Returns whether the Document Group 7 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG8_VALIDATE,		//Returns whether the Document Group 8 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG9_VALIDATE,		//Returns whether the Document Group 9 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG10_VALIDATE,		//Returns whether the Document Group 10 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG11_VALIDATE,		//Returns whether the Document Group 11 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG12_VALIDATE,		//Returns whether the Document Group 12 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG13_VALIDATE,		//Returns whether the Document Group 13 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG14_VALIDATE,		//Returns whether the Document Group 14 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG15_VALIDATE,		//Returns whether the Document Group 15 file hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_DG16_VALIDATE,		//Returns whether the Document Group 16 file hash value match the hash values in the SOD file, in ValidityStatus format
		
		RFID_SIGNEDATTRS_VALIDATE, //Returns whether the Signed Attributes hash value match the hash values in the SOD file, in ValidityStatus format
		RFID_SIGNATURE_VALIDATE,//Returns whether the signature validates against the Signed Atters hash using the Issuing State public key retrieved from the authenticated SOD file, in ValidityStatus format

		RFID_BAC_STATUS,		//Returns how the BAC was calculated, retrived from the MRZ or entered, in TriState format
		RFID_AIRBAUD,			//Returns the air baud rate that the RFID file was read at, in String format
		RFID_CHIPID,			//Returns the chip identifier of the current document, in String format
		RFID_DECODED_DG1_CODELINE,//Returns the decoded body of the DG1 RFID file as a codeline, in String forma
		RFID_DECODED_DG2_PHOTO, //Returns an array of data representing the decoded RFID photo from the DG2 file, in the file format specified by nImageFormat
	
		/// <summary>
		/// Each result kind has a matching count entry; read the count first and index each result
		/// below it.
		/// </summary>
		CODELINE_TEST_RESULT,	//Returns results of codeline tests, in TestResult struct format,
		TEST_RESULT,			//Returns results of non-codeline tests, in TestResult struct format
	
		CODELINE_TEST_RESULT_COUNT,//Returns the number of codeline test results, in Int32 format
		TEST_RESULT_COUNT,		//Returns the number of non-codeline test results, in Int32 format

		/// <summary>
		/// These last entries keep their position-derived values, unlike the same names in TestID,
		/// which are pinned at 254 to 258.
		/// </summary>
		RFID_ACTIVE_AUTHENTICATION, //Returns whether RFID Active Authentication was successful. The RFID document should be set to passive mode to enable this tag. In ValidityStatus format Added 5.2.22
		RFID_VALIDATE_DOC_SIGNER_CERT, //Returns whether the DocSigner certificate is valid against the CSCA Country signer used to validate whether it is revoked or not. In ValidityStatus format Added 8.2.0
		RFID_CHIP_AUTH_STATUS,	//Returns whether Chip Authentication was successful or not. In JNITriState format Added 8.2.6 only valid for OCR surveys
		RFID_TERMINAL_AUTH_STATUS, //Returns whether Terminal Authentication was successful or not. In JNITriState format Added 9.3.0 only valid for OCR surveys
		RFID_EF_CVCA_FILE,		//Returns the EF_CVCA file in byte array format
	}
}
