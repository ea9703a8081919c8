namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// List of TestIds available
	/// </summary>
	public enum TestID
	{
		/// <summary>
		/// The image tests take 0 to 4; the explicit jumps mark groups: MRZ tests from 100, the
		/// codeline summary at 199, RFID after it.
		/// </summary>
		IMAGE_VISIBLE,		//Visible image present
		IMAGE_IR,			//IR image present
		IMAGE_UV,			//UV image present
		IMAGE_COAX,			//Coaxial visible image present
		IMAGE_COAXIR,		//Coaxial IR image present
		/// <summary>
		/// Numbering restarts at 100, so the entries after it are 101 onward: MRZ_LEFT_MARGIN is
		/// 101 and MRZ_GAP_BELOW is 113.
		/// </summary>
		MRZ_NUM_OF_CHARS = 100,	//Num of chars pass
		MRZ_LEFT_MARGIN,	//Left margin pass
		MRZ_RIGHT_MARGIN,	//Right margin pass
		MRZ_POSITION_TOP,	//Y position from top pass
		MRZ_POSITION_BOTTOM,//Y position from bottom pass
		MRZ_SKEW,			//Codeline skew angle pass
		MRZ_SPOT_THRESHOLD,	//Threshold of number of pixels for OCR pass
		MRZ_BAD_CHARS,		//Bad chars (or ink splodges) pass
		MRZ_BROKEN_CHARS,	//Broken chars (ink splodges gone bad) pass
		MRZ_AVE_STROKE_WIDTH,//OCR Ave Stroke width - prenet thin and smudged characters
		MRZ_VALID_CHECK_DIGITS,//Check digits validate pass
		MRZ_CHAR_HEIGHT,	//Checks character height
		MRZ_CODELINE_WIDTH,
		MRZ_POSITION_MIDDLE,
		MRZ_GAP_BELOW,
		/// <summary>
		/// Pinned at 199, so RFID_BAC is 200, RFID_COM_FILE is 201 and RFID_DG1_FILE is 203.
		/// </summary>
		MRZ_CODELINE_VALID = 199, //Whether codeline result overall pass or fail  - used internally

		/* RFID Tests */
		RFID_BAC,		//Whether authentication is successful based on BAC calculation whether that be MRZ derived or user entered Added 5.2.22
		/// <summary>
		/// The DG file tests run 203 to 218 in order, so DGn is 202 + n, for example DG16 is 218.
		/// </summary>
		RFID_COM_FILE,	//Whether the COM file was successfully read from the document
		RFID_SOD_FILE,	//Whether the SOD file was successfully read from the document
		RFID_DG1_FILE,	//Whether the DG1 file was successfully read from the document
		RFID_DG2_FILE,	//Whether the DG2 file was successfully read from the document
		RFID_DG3_FILE,	//Whether the DG3 file was successfully read from the document
		RFID_DG4_FILE,	//Whether the DG4 file was successfully read from the document
		RFID_DG5_FILE,	//Whether the DG5 file was successfully read from the document
		RFID_DG6_FILE,	//Whether the DG6 file was successfully read from the document
		RFID_DG7_FILE,	//Whether the DG7 file was successfully read from the document
		RFID_DG8_FILE,	//Whether the DG8 file was successfully read from the document
		RFID_DG9_FILE,	//Whether the DG9 file was successfully read from the document
		RFID_DG10_FILE,	//Whether the DG10 file was successfully read from the document
		RFID_DG11_FILE,	//Whether the DG11 file was successfully read from the document
		RFID_DG12_FILE,	//Whether the DG12 file was successfully read from the document
		RFID_DG13_FILE,	//Whether the DG13 file was successfully read from the document
		RFID_DG14_FILE,	//Whether the DG14 file was successfully read from the document
		RFID_DG15_FILE,	//Whether the DG15 file was successfully read from the document
		RFID_DG16_FILE,	//Whether the DG16 file was successfully read from the document

		/// <summary>
		/// The hash tests follow at 219 to 234, so DGn hash is 218 + n; the signed attributes and
		/// signature tests are 235 and 236, then DG1 and DG2 data are 237 and 238.
		/// </summary>
		RFID_VALID_DG1_HASH,	//Whether the hash value of the DG1 file in the SOD file is valid
		RFID_VALID_DG2_HASH,	//Whether the hash value of the DG2 file in the SOD file is valid
		RFID_VALID_DG3_HASH,	//Whether the hash value of the DG3 file in the SOD file is valid
		RFID_VALID_DG4_HASH,	//Whether the hash value of the DG4 file in the SOD file is valid
		RFID_VALID_DG5_HASH,	//Whether the hash value of the DG5 file in the SOD file is valid
		RFID_VALID_DG6_HASH,	//Whether the hash value of the DG6 file in the SOD file is valid
		RFID_VALID_DG7_HASH,	//Whether the hash value of the DG7 file in the SOD file is valid
		RFID_VALID_DG8_HASH,	//Whether the hash value of the DG8 file in the SOD file is valid
		RFID_VALID_DG9_HASH,	//Whether the hash value of the DG9 file in the SOD file is valid
		RFID_VALID_DG10_HASH,	//Whether the hash value of the DG10 file in the SOD file is valid
		RFID_VALID_DG11_HASH,	//Whether the hash value of the DG11 file in the SOD file is valid
		RFID_VALID_DG12_HASH,	//Whether the hash value of the DG12 file in the SOD file is valid
		RFID_VALID_DG13_HASH,	//Whether the hash value of the DG13 file in the SOD file is valid
		RFID_VALID_DG14_HASH,	//Whether the hash value of the DG14 file in the SOD file is valid
		RFID_VALID_DG15_HASH,	//Whether the hash value of the DG15 file in the SOD file is valid
		RFID_VALID_DG16_HASH,	//Whether the hash value of the DG16 file in the SOD file is valid
		RFID_VALID_SIGNED_ATTRS,//Whether the signed attributes hash value in the SOD file is valid
		RFID_VALID_SIGNATURE,	//Whether the signature is valid (i.e. matches attribute hash)
		RFID_VALID_DG1_DATA,	//Whether the decoded DG1 matches the recorded hash
		RFID_VALID_DG2_DATA,	//Whether the decoded DG2 matches the recorded hash
		/// <summary>
		/// Pinned at 253, which leaves a gap after 238; the two entries after it are 254 and 255,
		/// just below the pinned 256.
		/// </summary>
		RFID_DG1_EQUALS_MRZ_CHARS = 253,//Whether the MRZ characters match the MRZ derived from the MRZ OCR

		/// <summary>
		/// Gets 254 implicitly; inserting anything here would collide with the pinned 256.
		/// </summary>
		RFID_ACTIVE_AUTHENTICATION, //Returns whether RFID Active Authentication was successful. The RFID document should be set to passive mode to enable this tag. In ValidityStatus format Added 5.2.22
		RFID_VALIDATE_DOC_SIGNER_CERT, //Returns whether the DocSigner certificate is valid against the CSCA Country signer used to validate whether it is revoked or not. In ValidityStatus format Added 8.2.0
		RFID_CHIP_AUTH_STATUS = 256,//Returns whether Chip Authentication was successful or not. In JNITriState format Added 8.2.6 only valid for OCR surveys
		RFID_TERMINAL_AUTH_STATUS = 257,//Returns whether Terminal Authentication was successful or not. In JNITriState format Added 9.3.0 only valid for OCR surveys
		RFID_EF_CVCA_FILE = 258,//Returns the EF_CVCA file in byte array format
		/// <summary>
		/// The explicit values from 256 to 260 must stay unique and match the native numbering.
		/// </summary>
		RTQA_TID_RFID_AIR_BAUD_RATE = 259,//RFID AirBaudRate in string format
		RTQA_TID_RFID_CHIP_ID = 260,//RFID Chip Id in string format 
	}
}
