namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Check digit types
	/// </summary>
	public enum QACheckDigitType
	{
		/// <summary>
		/// Values 0 to 4 match the five slots of CheckDigitDataList.
		/// </summary>
		QA_CDT_DocID,		//Check digit for document ID eg. passport number
		QA_CDT_DOB,			//Check digit for date of birth
		QA_CDT_Expiry,		//Check digit for date of expiry
		QA_CDT_OptionalData,//Check digit for optional data
		QA_CDT_Overall,		//Check digit for overall codeline
	}
}
