namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Check digit Result
	/// </summary>
	public enum QACheckDigitResult
	{
		/// <summary>
		/// Invalid is 0, so a zeroed or default struct reads as Invalid rather than NotValidated.
		/// </summary>
		RTQA_CDR_Invalid,
		RTQA_CDR_Valid,
		RTQA_CDR_Warning,
		RTQA_CDR_NotValidated
	}
}
