namespace TORRADOR.Readers.QA.FullPage
{
	/// <summary>
	/// Delegate for events
	/// </summary>
	/// <param name="aEventType"></param>
	public delegate void EventDelegate(EventType aEventType);
}
