using System.Runtime.InteropServices;

namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Struct containing data about test result
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	public struct TestResult
	{
        /// <summary>
        /// Sequential layout without Pack, unlike DecodedDG1Data, so native alignment padding
        /// applies.
        /// </summary>
        public TestID puTestID;//test result
		/// <summary>
		/// BStr fields are marshalled as COM BSTR strings rather than inline buffers.
		/// </summary>
		[MarshalAs (UnmanagedType.BStr)]
        public string puTestGroupName;
        [MarshalAs (UnmanagedType.BStr)]
        public string puName;
        public Result puResult;
	}
}
