// Stand-in for the reader SDK's RF module: the chip of the document on the stand-in's window.
using System;
using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.FullPage.LowLevel;
using DataDelegate = TORRADOR.Readers.FullPage.LowLevel.DataDelegate;
using EventDelegate = TORRADOR.Readers.FullPage.LowLevel.EventDelegate;

namespace TORRADOR.Readers.Modules
{
    public static class RF
    {
        public enum PASSPORT_APPLICATION
        {
            NOT_SELECTED,
            EPASSPORT,
            EDL
        }

        public enum RFItem
        {
            DG1, DG2, DG3, DG4, DG5, DG6, DG7, DG8, DG9, DG10, DG11, DG12, DG13, DG14, DG15, DG16,
            EF_DG1, EF_DG2, EF_DG3, EF_DG4, EF_DG5, EF_DG6, EF_DG7, EF_DG8, EF_DG9, EF_DG10, EF_DG11, EF_DG12, EF_DG13, EF_DG14
        }

        private static bool prInitialised;

        public static ErrorCode Initialise(RFIDSettings aSettings, DataDelegate aDataCallback, EventDelegate aEventCallback, bool aReserved1, bool aReserved2, IntPtr aParam)
        {
            // A reader without an RF antenna has no RF module to initialise.
            prInitialised = aSettings.puHasAntenna;
            return prInitialised ? ErrorCode.SUCCESS : ErrorCode.NoDeviceFound;
        }

        public static bool IsInitialised()
        {
            return prInitialised;
        }

        public static void CancelQueue()
        {
        }

        public static ErrorCode Shutdown()
        {
            prInitialised = false;
            return ErrorCode.SUCCESS;
        }

        public static ErrorCode OpenEx(bool aBlocking, string aCodeline, int aAntennaMode, int aMaxAPDUAttempts, int aBaudRate, bool aReserved, EventDelegate aEventCallback, IntPtr aParam, ErrorDelegate aErrorCallback, int aSequenceNum, PASSPORT_APPLICATION aApplication)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode SelectApplication(bool aBlocking, EventDelegate aEventCallback, IntPtr aParam, ErrorDelegate aErrorCallback, int aSequenceNum, PASSPORT_APPLICATION aApplication)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode DecodeDataGroup(bool aBlocking, RFItem aItem, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode GetFile(bool aBlocking, RFItem aItem, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode GetBacStatus(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode GetSacStatus(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode CheckPassiveAuthentication(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            throw new NotImplementedException();
        }
    }
}
