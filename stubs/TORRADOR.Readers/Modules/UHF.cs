// Stand-in for the reader SDK's UHF module: the tags in the stand-in's field (uhf/<tag>/).
using System;
using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.FullPage.LowLevel;
using DataDelegate = TORRADOR.Readers.FullPage.LowLevel.DataDelegate;
using EventDelegate = TORRADOR.Readers.FullPage.LowLevel.EventDelegate;

namespace TORRADOR.Readers.Modules
{
    public static class UHF
    {
        public enum MemoryBank
        {
            Reserved = 0,
            EPC = 1,
            TID = 2,
            User = 3
        }

        public static ErrorCode Initialise(ref UHFSettings aSettings)
        {
            throw new NotImplementedException();
        }

        public static bool IsInitialised()
        {
            throw new NotImplementedException();
        }

        public static ErrorCode Shutdown()
        {
            throw new NotImplementedException();
        }

        public static ErrorCode GetEPC(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, EventDelegate aEventCallback)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode GetTagID(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, EventDelegate aEventCallback, byte[] aArgs)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode GetMemoryBankData(bool aBlocking, MemoryBank aBank, uint aOffset, uint aLength, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, EventDelegate aEventCallback, byte[] aArgs)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode GetTagsInField(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, EventDelegate aEventCallback)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode GetTagMemoryFromMap(bool aBlocking, byte[] aTagsInField, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, EventDelegate aEventCallback)
        {
            throw new NotImplementedException();
        }
    }
}
