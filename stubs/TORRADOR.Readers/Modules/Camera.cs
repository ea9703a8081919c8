// Stand-in for the reader SDK's Camera module: detects the document on the stand-in's window and
// takes its pictures.
using System;
using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.FullPage.LowLevel;
using DataDelegate = TORRADOR.Readers.FullPage.LowLevel.DataDelegate;
using EventDelegate = TORRADOR.Readers.FullPage.LowLevel.EventDelegate;

namespace TORRADOR.Readers.Modules
{
    public static class Camera
    {
        public static ErrorCode Initialise(ref CameraSettings aCameraSettings, string aReaderDir, bool aReserved)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode LocateDocumentTwoSided(bool aBlocking, bool aReserved, ref Box aPosition, ref Box aPositionSide2, ref bool aLocated, ref CameraSettings aCameraSettings, ref OcrUserSettings aOcrUserSettings, ref DocDetectSettings aDocDetectSettings, bool aUseImageSettings, ErrorDelegate aErrorCallback, ref DocumentPositionSettings aPositionSettings, ref DocumentPositionSettings aPositionSettingsSide2, ref ImageSettings aImageSettings)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode DetectDocumentTwoSided(bool aBlocking, bool aReserved1, bool aReserved2, ref Box aPosition, ref Box aPositionSide2, ref CameraSettings aCameraSettings, ref OcrUserSettings aOcrUserSettings, ref DocDetectSettings aDocDetectSettings, EventDelegate aDetectedCallback, EventDelegate aFailedCallback, DataDelegate aDataCallback, IntPtr aParam, ErrorDelegate aErrorCallback, ref DocumentPositionSettings aPositionSettings, ref DocumentPositionSettings aPositionSettingsSide2, ref ImageSettings aImageSettings, EjectMode aEjectMode)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode DetectDocument(bool aBlocking, bool aReserved1, bool aReserved2, ref Box aPosition, ref CameraSettings aCameraSettings, ref OcrUserSettings aOcrUserSettings, ref DocDetectSettings aDocDetectSettings, EventDelegate aDetectedCallback, EventDelegate aFailedCallback, DataDelegate aDataCallback, IntPtr aParam, ErrorDelegate aErrorCallback, ref DocumentPositionSettings aPositionSettings, ref ImageSettings aImageSettings, EjectMode aEjectMode)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode TakeSnapshot(bool aBlocking, int aImageType, int aFlags, ref CameraLightSettings aLightSettings, ref CameraSettings aCameraSettings, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            throw new NotImplementedException();
        }

        public static void CancelQueue()
        {
            throw new NotImplementedException();
        }

        public static void Shutdown()
        {
            throw new NotImplementedException();
        }
    }
}
