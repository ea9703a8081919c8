namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Validation codes - eg. DSC validates against CSC
	/// </summary>
	public enum ValidationCode
	{
		/// <summary>
		/// INVALID is 0 and is the default; the NO_*_LOADED codes mean validation was not possible,
		/// not that it failed.
		/// </summary>
		INVALID,
		VALID,
		VALID_WITH_REVOKED_CERT,
		NO_DSC_LOADED,
		NO_CSC_LOADED,
	}
}
