namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Enumeration of image formats available
	/// </summary>
	public enum ImageFormat
	{
		/// <summary>
		/// The position gives the value passed as nImageFormat, so the order must not change.
		/// </summary>
		GDIPLUSBITMAP,	//Returns the image in Bitmap format to the unmanaged library
		JPEG,			//Returns an image in JPEG format
		PNG,			//Returns an image in PNG format
		BMP,				//Returns an image in BMP format
		IF_NO_IMAGE		//No image: no conversion is made
	}
}
