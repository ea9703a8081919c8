using TORRADOR.Readers.FullPage;

namespace ReaderExpoCore.Source.Interface
{
    /// <summary>
    /// The type of data going out of a monitor.
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// Explicit values keep each task type's number fixed.
        /// </summary>
        ReaderStatus = 0,
        ReadProgress = 1,
        ReaderEvent = 2,
        MRZCorrection = 3
    }

    /// <summary>
    /// Returns object so a handler can send a reply back to the caller.
    /// </summary>
    public delegate object InterfaceCallback(InterfaceEventArgs aEventArgs);
}
