// Stand-in for the reader SDK's high-level full-page reader, driven by ReaderExpoCore.
using System;
using TORRADOR.Readers.Modules;

namespace TORRADOR.Readers.FullPage
{
    public static class Reader
    {
        public static ErrorCode Initialise(DataDelegate aDataCallback, EventDelegate aEventCallback, ErrorDelegate aErrorCallback, CertificateDelegate aCertificateCallback, bool aReserved1, bool aReserved2)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode Shutdown()
        {
            throw new NotImplementedException();
        }

        public static ErrorCode SetState(ReaderState aState, bool aReserved)
        {
            throw new NotImplementedException();
        }

        public static ReaderState GetState()
        {
            throw new NotImplementedException();
        }

        public static ErrorCode GetSettings(out ReaderSettings aSettings)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode UpdateSettings(ReaderSettings aSettings)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode SaveSettings()
        {
            throw new NotImplementedException();
        }

        public static ErrorCode Reset()
        {
            throw new NotImplementedException();
        }

        public static ErrorCode GetPluginName(ref string aPluginName, int aIndex)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode EnablePlugin(string aPluginName, bool aEnabled)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode EnableLogging(bool aEnabled, int aLogLevel, int aLogMask, string aFileName)
        {
            throw new NotImplementedException();
        }

        /// <summary>Takes the document off the window.</summary>
        public static ErrorCode EjectDocument()
        {
            StandIn.Eject();
            return ErrorCode.SUCCESS;
        }
    }
}
