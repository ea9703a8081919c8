namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Tristate for various items
	/// </summary>
	public enum TriState
	{
		/// <summary>
		/// Zero is NOT_PERFORMED, so a default value means the check did not run, not that it
		/// failed.
		/// </summary>
		FAILURE = -1,
		NOT_PERFORMED = 0,
		SUCCESS = 1
	}
}
