/*
 * Configuration keys with fixed numeric values, and delegates that read a setting as an untyped
 * object or write one, reporting success as a bool.
 */
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source {
    public delegate object GetConfigCallback(ConfigSetting aConfigSetting);
    public delegate bool SetConfigCallback(ConfigSetting aConfigSetting, object aObjectData);
    
    public enum ConfigSetting {
        LastUserScheme     = 0,
        LoggingEnabled     = 1,
        SaveImages         = 2,
        SaveImagesLocation = 3,
        LastSaveImagesIndex = 4,
        SaveImagesEncoding = 5
    };
}
