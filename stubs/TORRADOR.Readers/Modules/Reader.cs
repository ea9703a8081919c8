// Stand-in for the reader SDK's low-level Reader module (logging, settings, error handler).
using System;
using TORRADOR.Readers.FullPage;

namespace TORRADOR.Readers.Modules
{
    public static class Reader
    {
        private static ErrorDelegate prErrorHandler;

        /// <summary>The error callback set with SetErrorHandler, for the other modules.</summary>
        internal static void ReportError(ErrorCode aErrorCode, string aMessage)
        {
            StandIn.Log("Error " + aErrorCode + ": " + aMessage);
            ErrorDelegate handler = prErrorHandler;
            if (handler != null)
            {
                handler(aErrorCode, aMessage);
            }
        }

        /// <summary>Reports an error to aErrorCallback, or to the error handler when that is null.</summary>
        internal static void ReportError(ErrorDelegate aErrorCallback, ErrorCode aErrorCode, string aMessage)
        {
            if (aErrorCallback == null)
            {
                ReportError(aErrorCode, aMessage);
                return;
            }
            StandIn.Log("Error " + aErrorCode + ": " + aMessage);
            aErrorCallback(aErrorCode, aMessage);
        }

        public static ErrorCode InitialiseLogging(bool aEnabled, int aLogLevel, int aLogMask, string aFileName)
        {
            StandIn.SetLogFile(aEnabled ? aFileName : null);
            return ErrorCode.SUCCESS;
        }

        public static void ShutdownLogging()
        {
            StandIn.SetLogFile(null);
        }

        public static ErrorCode LoadSettings(out ReaderSettings aSettings)
        {
            ErrorCode result = StandIn.LoadSettings(out aSettings);
            StandIn.Log("LoadSettings: " + result);
            return result;
        }

        public static void SetErrorHandler(ErrorDelegate aErrorHandler, IntPtr aParam)
        {
            prErrorHandler = aErrorHandler;
        }

        public static void DestroyCachedData()
        {
            Imaging.FreeImages();
        }
    }
}
