namespace TORRADOR.Readers.QA.FullPage
{
    /// <summary>
    /// Enumeration of image types
    /// NB: Coaxial is not currently implemented
	/// </summary>
	public enum ImageType
	{
		/// <summary>
		/// The reserved slots keep the positions needed by any later types; replacing one changes
		/// no existing value.
		/// </summary>
		IR,
		VISIBLE,
		UV,
		RESERVED1,
		RESERVED2,
	}
}
