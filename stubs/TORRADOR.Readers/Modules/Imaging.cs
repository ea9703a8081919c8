// Stand-in for the reader SDK's Imaging module: post-processes the stand-in camera's pictures and
// reads the codeline off them.
// Pictures are handed out by pointer: each pointer is unmanaged memory holding the picture as a BMP
// file, and the module keeps a table of them (which light and document side each one shows, and
// the codeline printed on that side) until DestroyCachedData or Shutdown frees them. The "OCR"
// reads the codeline that the document's folder gives for the side the picture came from.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.FullPage.LowLevel;
using DataDelegate = TORRADOR.Readers.FullPage.LowLevel.DataDelegate;
using EventDelegate = TORRADOR.Readers.FullPage.LowLevel.EventDelegate;

namespace TORRADOR.Readers.Modules
{
    /// <summary>A picture handed out by pointer (or, with Light "codeline", a codeline's text).</summary>
    internal class Picture
    {
        public byte[] Bytes;
        public string Light;
        public int Side;
        public string Codeline;
        /// <summary>Split images: the rear side, taken with the front.</summary>
        public Picture Rear;
    }

    public static partial class Imaging
    {
        private static readonly Dictionary<IntPtr, Picture> prPictures = new Dictionary<IntPtr, Picture>();
        private static volatile bool prInitialised;

        public static ErrorCode Initialise(ref CameraSettings aCameraSettings, string aReaderDir, ref DirtDetectSettings aDirtDetectSettings, ref ImageSettings aImageSettings)
        {
            prInitialised = true;
            StandIn.Log("Imaging initialised");
            return ErrorCode.SUCCESS;
        }

        public static ErrorCode PostProcessImage(bool aBlocking, IntPtr aImage, int aImageType, int aFlags, bool aColourFromNIR, int aOptions, int aVisibleSplit, int aCMatrix, float aGamma, ref CameraSettings aCameraSettings, ref DocDetectSettings aDocDetectSettings, ref Box aPosition, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, ref DocumentPositionSettings aPositionSettings)
        {
            return PostProcess(aBlocking, aImage, false, aGamma, aDataCallback, aParam, aSequenceNum, aErrorCallback);
        }

        public static ErrorCode PostProcessImageTwoSided(bool aBlocking, IntPtr aImage, int aImageType, int aFlags, bool aColourFromNIR, int aOptions, int aVisibleSplit, int aCMatrix, float aGamma, ref CameraSettings aCameraSettings, ref DocDetectSettings aDocDetectSettings, ref Box aPosition, ref Box aPositionSide2, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, ref DocumentPositionSettings aPositionSettings, ref DocumentPositionSettings aPositionSettingsSide2)
        {
            return PostProcess(aBlocking, aImage, true, aGamma, aDataCallback, aParam, aSequenceNum, aErrorCallback);
        }

        /// <summary>
        /// Delivers the picture behind aImage as a 24-bit BMP with aGamma applied; two-sided, its
        /// front and then its rear.
        /// </summary>
        private static ErrorCode PostProcess(bool aBlocking, IntPtr aImage, bool aTwoSided, float aGamma, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            if (!prInitialised)
            {
                return ErrorCode.E_NOT_INITIALISED;
            }
            Picture picture = Find(aImage);
            if (picture == null || picture.Light == "codeline")
            {
                Reader.ReportError(aErrorCallback, ErrorCode.E_INVALID_PARAMETER, "PostProcessImage: not a picture of the reader");
                return ErrorCode.E_INVALID_PARAMETER;
            }
            StandIn.DeviceQueue.Run(aBlocking, () =>
            {
                List<Picture> sides = new List<Picture> { picture };
                if (aTwoSided && picture.Rear != null)
                {
                    sides.Add(picture.Rear);
                }
                foreach (Picture side in sides)
                {
                    Picture result = new Picture { Light = side.Light, Side = side.Side, Codeline = side.Codeline };
                    try
                    {
                        result.Bytes = Process(side.Bytes, aGamma);
                    }
                    catch (ArgumentException ex)
                    {
                        Reader.ReportError(aErrorCallback, ErrorCode.E_CONVERSION, "PostProcessImage: " + side.Light + " side " + side.Side + " is not an image: " + ex.Message);
                        return;
                    }
                    IntPtr pointer = HandOut(result);
                    StandIn.Log("PostProcessImage: " + side.Light + " side " + side.Side);
                    if (aDataCallback != null)
                    {
                        aDataCallback(aParam, aSequenceNum, DataFormat.DF_IMAGE, result.Bytes.Length, pointer);
                    }
                }
            });
            return ErrorCode.SUCCESS;
        }

        /// <summary>Redraws a picture as a 24-bit BMP, with aGamma applied when it is not 1.</summary>
        private static byte[] Process(byte[] aBmp, float aGamma)
        {
            using (MemoryStream input = new MemoryStream(aBmp))
            using (Bitmap source = new Bitmap(input))
            using (Bitmap target = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                if (aGamma > 0 && aGamma != 1)
                {
                    attributes.SetGamma(aGamma);
                }
                using (Graphics graphics = Graphics.FromImage(target))
                {
                    graphics.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                }
                return Bmp(target);
            }
        }

        internal static byte[] Bmp(Bitmap aBitmap)
        {
            using (MemoryStream output = new MemoryStream())
            {
                aBitmap.Save(output, ImageFormat.Bmp);
                return output.ToArray();
            }
        }

        public static ErrorCode ReadCodeline(bool aBlocking, IntPtr aIRImage, bool aReserved, ref OcrSettings aOcrSettings, ref OcrUserSettings aOcrUserSettings, ref Box aPosition, ref bool aTooLight, ref bool aUpsideDown, ref int aThresholdUsed, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, ref ImageSettings aImageSettings, ref DocumentPositionSettings aPositionSettings, ref int aDirtPosition)
        {
            return Ocr(aBlocking, aIRImage, IntPtr.Zero, aDataCallback, aParam, aSequenceNum, aErrorCallback);
        }

        public static ErrorCode ReadCodelineTwoSided(bool aBlocking, IntPtr aIRImage, bool aReserved, ref OcrSettings aOcrSettings, ref OcrUserSettings aOcrUserSettings, ref Box aPosition, ref bool aTooLight, ref bool aUpsideDown, ref int aThresholdUsed, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, ref ImageSettings aImageSettings, ref DocumentPositionSettings aPositionSettings, ref int aDirtPosition, IntPtr aIRImageSide2, ref bool aUsedDocLocation)
        {
            return Ocr(aBlocking, aIRImage, aIRImageSide2, aDataCallback, aParam, aSequenceNum, aErrorCallback);
        }

        /// <summary>
        /// Reads the codeline off aImage (or, when it has none, off aImageSide2) and delivers it as
        /// ASCII, its lines joined by '\r'; no codeline gives length 0.
        /// </summary>
        private static ErrorCode Ocr(bool aBlocking, IntPtr aImage, IntPtr aImageSide2, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            if (!prInitialised)
            {
                return ErrorCode.E_NOT_INITIALISED;
            }
            Picture picture = Find(aImage);
            Picture side2 = aImageSide2 == IntPtr.Zero ? null : Find(aImageSide2);
            if (picture == null || (aImageSide2 != IntPtr.Zero && side2 == null))
            {
                Reader.ReportError(aErrorCallback, ErrorCode.E_INVALID_PARAMETER, "ReadCodeline: not a picture of the reader");
                return ErrorCode.E_INVALID_PARAMETER;
            }
            StandIn.DeviceQueue.Run(aBlocking, () =>
            {
                string codeline = picture.Codeline.Length == 0 && side2 != null ? side2.Codeline : picture.Codeline;
                StandIn.Log("ReadCodeline: " + codeline.Replace('\r', '|'));
                Picture text = new Picture { Bytes = Encoding.ASCII.GetBytes(codeline), Light = "codeline", Codeline = codeline };
                IntPtr pointer = text.Bytes.Length == 0 ? IntPtr.Zero : HandOut(text);
                if (aDataCallback != null)
                {
                    aDataCallback(aParam, aSequenceNum, DataFormat.DF_TEXT, text.Bytes.Length, pointer);
                }
            });
            return ErrorCode.SUCCESS;
        }

        /// <summary>The picture at aImage, read from its memory; null when it is not one (or freed).</summary>
        public static Bitmap PtrToBitmap(IntPtr aImage)
        {
            Picture picture = Find(aImage);
            if (picture == null)
            {
                return null;
            }
            byte[] bytes = new byte[picture.Bytes.Length];
            Marshal.Copy(aImage, bytes, 0, bytes.Length);
            using (MemoryStream input = new MemoryStream(bytes))
            using (Bitmap bitmap = new Bitmap(input))
            {
                return new Bitmap(bitmap);
            }
        }

        /// <summary>Copies a picture into unmanaged memory and keeps it in the table.</summary>
        internal static IntPtr HandOut(Picture aPicture)
        {
            IntPtr pointer = Marshal.AllocHGlobal(aPicture.Bytes.Length);
            Marshal.Copy(aPicture.Bytes, 0, pointer, aPicture.Bytes.Length);
            lock (prPictures)
            {
                prPictures[pointer] = aPicture;
            }
            return pointer;
        }

        private static Picture Find(IntPtr aImage)
        {
            Picture picture;
            lock (prPictures)
            {
                return prPictures.TryGetValue(aImage, out picture) ? picture : null;
            }
        }

        /// <summary>Frees the images this module handed out (Reader.DestroyCachedData).</summary>
        internal static void FreeImages()
        {
            lock (prPictures)
            {
                foreach (IntPtr pointer in prPictures.Keys)
                {
                    Marshal.FreeHGlobal(pointer);
                }
                prPictures.Clear();
            }
        }

        public static void CancelQueue()
        {
            StandIn.DeviceQueue.Cancel();
        }

        public static void Shutdown()
        {
            CancelQueue();
            FreeImages();
            prInitialised = false;
            StandIn.Log("Imaging shut down");
        }
    }
}
