using TORRADOR.Readers.FullPage;

using ReaderExpoCore.Source.Feature;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.Reader
{
    /// <summary>
    /// Passed by ref so a handler edits the settings the reader will actually apply.
    /// </summary>
    public delegate void SettingsChangeCallback(ref ReaderSettings aSettings);

    /// <summary>
    /// Numbered explicitly so each state keeps a fixed integer value.
    /// </summary>
    public enum ReaderState
    {
        Initialising = 0,
        Enabled = 1,
        Disabled = 2,
        Asleep = 3,                 // Window brought down.
        Suspended = 4,              // This is where we pause the reader development in case the UI wants to modify
                                    // the settings.
        ReadingData = 5,
        Shutdown = 6,
        Error = 7
    }
}
