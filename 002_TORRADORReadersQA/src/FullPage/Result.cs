namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Overall codeline result
	/// </summary>
	public enum Result
	{
		/// <summary>
		/// FAIL is 0, so a default TestResult reads as a failure.
		/// </summary>
		FAIL,
		PASS,
		CONFIMATION_NEEDED,
		ERROR
	}
}
