// Stand-in for the reader SDK's Imaging module: post-processes the stand-in camera's pictures and
// reads the codeline off them.
using System;
using System.Drawing;
using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.FullPage.LowLevel;
using DataDelegate = TORRADOR.Readers.FullPage.LowLevel.DataDelegate;
using EventDelegate = TORRADOR.Readers.FullPage.LowLevel.EventDelegate;

namespace TORRADOR.Readers.Modules
{
    public static partial class Imaging
    {
        public static ErrorCode Initialise(ref CameraSettings aCameraSettings, string aReaderDir, ref DirtDetectSettings aDirtDetectSettings, ref ImageSettings aImageSettings)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode PostProcessImage(bool aBlocking, IntPtr aImage, int aImageType, int aFlags, bool aColourFromNIR, int aOptions, int aVisibleSplit, int aCMatrix, float aGamma, ref CameraSettings aCameraSettings, ref DocDetectSettings aDocDetectSettings, ref Box aPosition, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, ref DocumentPositionSettings aPositionSettings)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode PostProcessImageTwoSided(bool aBlocking, IntPtr aImage, int aImageType, int aFlags, bool aColourFromNIR, int aOptions, int aVisibleSplit, int aCMatrix, float aGamma, ref CameraSettings aCameraSettings, ref DocDetectSettings aDocDetectSettings, ref Box aPosition, ref Box aPositionSide2, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, ref DocumentPositionSettings aPositionSettings, ref DocumentPositionSettings aPositionSettingsSide2)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode ReadCodeline(bool aBlocking, IntPtr aIRImage, bool aReserved, ref OcrSettings aOcrSettings, ref OcrUserSettings aOcrUserSettings, ref Box aPosition, ref bool aTooLight, ref bool aUpsideDown, ref int aThresholdUsed, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, ref ImageSettings aImageSettings, ref DocumentPositionSettings aPositionSettings, ref int aDirtPosition)
        {
            throw new NotImplementedException();
        }

        public static ErrorCode ReadCodelineTwoSided(bool aBlocking, IntPtr aIRImage, bool aReserved, ref OcrSettings aOcrSettings, ref OcrUserSettings aOcrUserSettings, ref Box aPosition, ref bool aTooLight, ref bool aUpsideDown, ref int aThresholdUsed, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, ref ImageSettings aImageSettings, ref DocumentPositionSettings aPositionSettings, ref int aDirtPosition, IntPtr aIRImageSide2, ref bool aUsedDocLocation)
        {
            throw new NotImplementedException();
        }

        public static Bitmap PtrToBitmap(IntPtr aImage)
        {
            throw new NotImplementedException();
        }

        /// <summary>Frees the images this module handed out (Reader.DestroyCachedData).</summary>
        internal static void FreeImages()
        {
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
