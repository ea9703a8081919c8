namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Progress delegate callback for progress update
	/// </summary>
	/// <param name="aProgressPercentage"></param>
	/// <returns></returns>
	public delegate bool ProgressDelegate(float aProgressPercentage);
}
