// Stand-in for the reader SDK's Camera module: detects the document on the stand-in's window and
// takes its pictures. A picture is the document's image file for the light asked for (vis.bmp,
// ir.bmp, uv.bmp); when the camera gives split images it also holds the rear side (vis2.bmp, ...),
// a blank one when the document has no rear image. Detection waits on the device's worker thread
// until a document is on the window; CancelQueue and Shutdown stop that wait.
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.FullPage.LowLevel;
using DataDelegate = TORRADOR.Readers.FullPage.LowLevel.DataDelegate;
using EventDelegate = TORRADOR.Readers.FullPage.LowLevel.EventDelegate;

namespace TORRADOR.Readers.Modules
{
    public static class Camera
    {
        private static volatile bool prInitialised;
        /// <summary>Raised by CancelQueue and Shutdown; a detection started under an older value stops.</summary>
        private static int prCancelCount;

        public static ErrorCode Initialise(ref CameraSettings aCameraSettings, string aReaderDir, bool aReserved)
        {
            prInitialised = true;
            StandIn.Log("Camera initialised, split images " + aCameraSettings.puSplitImage);
            return ErrorCode.SUCCESS;
        }

        public static ErrorCode LocateDocumentTwoSided(bool aBlocking, bool aReserved, ref Box aPosition, ref Box aPositionSide2, ref bool aLocated, ref CameraSettings aCameraSettings, ref OcrUserSettings aOcrUserSettings, ref DocDetectSettings aDocDetectSettings, bool aUseImageSettings, ErrorDelegate aErrorCallback, ref DocumentPositionSettings aPositionSettings, ref DocumentPositionSettings aPositionSettingsSide2, ref ImageSettings aImageSettings)
        {
            if (!prInitialised)
            {
                return ErrorCode.E_NOT_INITIALISED;
            }
            Document document = StandIn.DocumentOnWindow();
            aLocated = document != null;
            if (aLocated)
            {
                aPosition = Bounds(document, 1);
                aPositionSide2 = Bounds(document, 2);
            }
            return ErrorCode.SUCCESS;
        }

        /// <summary>Where a side lies on the window: the size of its visible (or IR) image.</summary>
        private static Box Bounds(Document aDocument, int aSide)
        {
            byte[] image = aDocument.Image("vis", aSide) ?? aDocument.Image("ir", aSide);
            if (image == null)
            {
                return new Box();
            }
            try
            {
                using (Image picture = Image.FromStream(new MemoryStream(image), false, false))
                {
                    return new Box { right = picture.Width, bottom = picture.Height };
                }
            }
            catch (ArgumentException)
            {
                return new Box();
            }
        }

        public static ErrorCode DetectDocumentTwoSided(bool aBlocking, bool aReserved1, bool aReserved2, ref Box aPosition, ref Box aPositionSide2, ref CameraSettings aCameraSettings, ref OcrUserSettings aOcrUserSettings, ref DocDetectSettings aDocDetectSettings, EventDelegate aDetectedCallback, EventDelegate aFailedCallback, DataDelegate aDataCallback, IntPtr aParam, ErrorDelegate aErrorCallback, ref DocumentPositionSettings aPositionSettings, ref DocumentPositionSettings aPositionSettingsSide2, ref ImageSettings aImageSettings, EjectMode aEjectMode)
        {
            return Detect(aBlocking, aDetectedCallback, aFailedCallback, aParam);
        }

        public static ErrorCode DetectDocument(bool aBlocking, bool aReserved1, bool aReserved2, ref Box aPosition, ref CameraSettings aCameraSettings, ref OcrUserSettings aOcrUserSettings, ref DocDetectSettings aDocDetectSettings, EventDelegate aDetectedCallback, EventDelegate aFailedCallback, DataDelegate aDataCallback, IntPtr aParam, ErrorDelegate aErrorCallback, ref DocumentPositionSettings aPositionSettings, ref ImageSettings aImageSettings, EjectMode aEjectMode)
        {
            return Detect(aBlocking, aDetectedCallback, aFailedCallback, aParam);
        }

        /// <summary>
        /// Waits until a document is on the window, then raises SUCCESS; a cancelled wait raises
        /// FAILURE through aFailedCallback.
        /// </summary>
        private static ErrorCode Detect(bool aBlocking, EventDelegate aDetectedCallback, EventDelegate aFailedCallback, IntPtr aParam)
        {
            if (!prInitialised)
            {
                return ErrorCode.E_NOT_INITIALISED;
            }
            int cancelCount = prCancelCount;
            StandIn.DeviceQueue.Run(aBlocking, () =>
            {
                bool waited = false;
                while (cancelCount == prCancelCount && StandIn.DocumentOnWindow() == null)
                {
                    waited = true;
                    Thread.Sleep(100);
                }
                if (waited && cancelCount == prCancelCount)
                {
                    // a document just placed: let its files finish arriving
                    Thread.Sleep(300);
                }
                bool detected = cancelCount == prCancelCount;
                StandIn.Log("DetectDocument: " + (detected ? "document detected" : "cancelled"));
                EventDelegate callback = detected ? aDetectedCallback : aFailedCallback;
                if (callback != null)
                {
                    callback(aParam, detected ? EventCode.SUCCESS : EventCode.FAILURE);
                }
            });
            return ErrorCode.SUCCESS;
        }

        public static ErrorCode TakeSnapshot(bool aBlocking, int aImageType, int aFlags, ref CameraLightSettings aLightSettings, ref CameraSettings aCameraSettings, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            if (!prInitialised)
            {
                return ErrorCode.E_NOT_INITIALISED;
            }
            bool split = aCameraSettings.puSplitImage;
            string light = aImageType == (int)ImageType.IR_IMAGE ? "ir" : aImageType == (int)ImageType.UV_IMAGE ? "uv" : "vis";
            StandIn.DeviceQueue.Run(aBlocking, () =>
            {
                Document document = StandIn.DocumentOnWindow();
                Picture front = document == null ? null : Side(document, light, 1);
                if (front != null && split)
                {
                    front.Rear = Side(document, light, 2);
                    if (front.Rear.Bytes == null && front.Bytes != null)
                    {
                        front.Rear.Bytes = Blank(front.Bytes);
                    }
                    else if (front.Bytes == null && front.Rear.Bytes != null)
                    {
                        front.Bytes = Blank(front.Rear.Bytes);
                    }
                }
                if (front == null || front.Bytes == null)
                {
                    Reader.ReportError(aErrorCallback, ErrorCode.E_NO_DOCUMENT, "TakeSnapshot: no " + light + " image of a document on the window");
                    return;
                }
                IntPtr pointer = Imaging.HandOut(front);
                StandIn.Log("TakeSnapshot: " + light + (split ? ", both sides" : ""));
                if (aDataCallback != null)
                {
                    aDataCallback(aParam, aSequenceNum, DataFormat.DF_IMAGE, front.Bytes.Length, pointer);
                }
            });
            return ErrorCode.SUCCESS;
        }

        private static Picture Side(Document aDocument, string aLight, int aSide)
        {
            return new Picture { Bytes = aDocument.Image(aLight, aSide), Light = aLight, Side = aSide, Codeline = aDocument.Codeline(aSide) };
        }

        /// <summary>A white picture the size of aLike (the empty side of a one-sided document).</summary>
        private static byte[] Blank(byte[] aLike)
        {
            Size size;
            try
            {
                using (Image like = Image.FromStream(new MemoryStream(aLike), false, false))
                {
                    size = like.Size;
                }
            }
            catch (ArgumentException)
            {
                size = new Size(1, 1);
            }
            using (Bitmap blank = new Bitmap(size.Width, size.Height))
            using (Graphics graphics = Graphics.FromImage(blank))
            {
                graphics.Clear(Color.White);
                return Imaging.Bmp(blank);
            }
        }

        public static void CancelQueue()
        {
            Interlocked.Increment(ref prCancelCount);
            StandIn.DeviceQueue.Cancel();
        }

        public static void Shutdown()
        {
            CancelQueue();
            prInitialised = false;
            StandIn.Log("Camera shut down");
        }
    }
}
