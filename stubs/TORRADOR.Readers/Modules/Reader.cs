// Stand-in for the reader SDK's low-level Reader module (logging, settings, error handler).
using System;
using System.Runtime.InteropServices;
using TORRADOR.Readers.FullPage;
using DataDelegate = TORRADOR.Readers.FullPage.LowLevel.DataDelegate;

namespace TORRADOR.Readers.Modules
{
    public static class Reader
    {
        private static ErrorDelegate prErrorHandler;

        /// <summary>The error callback set with SetErrorHandler, for the other modules.</summary>
        internal static void ReportError(ErrorCode aErrorCode, string aMessage)
        {
            ReportError(null, aErrorCode, aMessage);
        }

        /// <summary>Reports an error to aErrorCallback, or to the error handler when that is null.</summary>
        internal static void ReportError(ErrorDelegate aErrorCallback, ErrorCode aErrorCode, string aMessage)
        {
            StandIn.Log("Error " + aErrorCode + ": " + aMessage);
            ErrorDelegate handler = aErrorCallback ?? prErrorHandler;
            if (handler != null)
            {
                handler(aErrorCode, aMessage);
            }
        }

        /// <summary>Hands aData to the callback in unmanaged memory, freed when the callback returns.</summary>
        internal static ErrorCode Send(DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, DataFormat aFormat, byte[] aData)
        {
            IntPtr data = Marshal.AllocHGlobal(Math.Max(aData.Length, 1));
            try
            {
                Marshal.Copy(aData, 0, data, aData.Length);
                if (aDataCallback != null)
                {
                    aDataCallback(aParam, aSequenceNum, aFormat, aData.Length, data);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
            return ErrorCode.SUCCESS;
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
