namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Event types sent to callback event handler
	/// </summary>
	public enum EventType
	{
		/// <summary>
		/// Members are implicit and sent as-is through the native callback, so their order must
		/// stay fixed.
		/// </summary>
		INITIALISE_LOAD_DOCS_CONFIG,//Loading Document types configuration file
		INITIALISE_LOAD_READER_CONFIG,//Loading Reader configuration file
		INITIALISE_SETUP_READER,	//Setting up TORRADORReader object
		INITIALISE_COMPLETE,		//Library initialisation complete

		DOC_TYPES_LIST_START,		//Document type list extraction commenced
		DOC_TYPES_LIST_END,			//Document type list extraction complete

		/// <summary>
		/// In blocking mode, StartScan, GetData and StopScan are refused unless this state has been
		/// reached.
		/// </summary>
		READY_FOR_COMMAND,			//Library is Ready to receive a command (Blocking mode eg. StartScan, GetData, StopScan will not be processed if mode is not READY_FOR_COMMAND)

		DOC_ON_WINDOW,				//Document has been placed on image window (callback function)
		DOC_OFF_WINDOW,				//Document has been removed from window (callback function)

		DOC_READ_START,				//Started reading in images and analysing document (callback function)
		DOC_READ_END,				//Document analysis complete

		DOC_DATA_RESULTS_START,		//Started extracting data results from analysed document
		DOC_DATA_RESULTS_END,		//Completed data results extraction.

		ERROR_RECOVERY_LAUNCHED		//Error recovery processed launched. Used when error such as PDF417 decoding error occurs.
	}
}
