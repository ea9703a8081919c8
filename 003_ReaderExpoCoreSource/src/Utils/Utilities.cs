using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using TORRADOR.Readers;
using TORRADOR.Readers.FullPage;

namespace ReaderExpoCore.Source.Utils
{
    public static class Utilities
    {
        private static ResourceManager prResourceMgr;
        private static CultureInfo prCulture;

        /// <summary>
        /// Peeks up the stack to find the method which called the current one that was passed in.
        /// </summary>
        /// <param name="aCurrentMethod">The current method that will be looked up in the stack.</param>
        /// <returns>The method that called the passed in method.</returns>
        public static MethodBase PeekCallingMethod(MethodBase aCurrentMethod)
        {
            var st = new System.Diagnostics.StackTrace();
            var frameNum = -1;
            var frames = st.GetFrames();
            // Only the first frame that matches is used, so under recursion the caller found is
            // that of the innermost call.
            for (int i = 0; i < frames.Length; ++i)
            {
                if (frames[i].GetMethod() == aCurrentMethod)
                {
                    frameNum = i;
                    break;
                }
            }

            if (frameNum < 0 || frameNum + 1 >= frames.Length)
                return null;
            return frames[frameNum + 1].GetMethod();
        }

        /// <summary>
        /// Converts raw form of a JPEG2000 buffer into a .NET bitmap.
        /// </summary>
        /// <param name="aInputBuffer"></param>
        /// <returns>Bitmap</returns>
        public static Bitmap ConvertBitmap(Byte[] aInputBuffer)
        {
            try
            {
                // Checks the first 8 bytes against a fixed signature, so a buffer shorter than 8
                // bytes throws and goes to the catch.
                if (aInputBuffer[0] == 0x00 && aInputBuffer[1] == 0x00 && aInputBuffer[2] == 0x00 && aInputBuffer[3] == 0x0C && aInputBuffer[4] == 0x6A && aInputBuffer[5] == 0x50 && aInputBuffer[6] == 0x20 && aInputBuffer[7] == 0x20)
                {
                    //Image is JPEG2000, convert to a format we can use.
                    var convertedBuffer = default(Byte[]);
                    TORRADOR.Readers.Modules.Imaging.ConvertFormat(ImageFormats.Jpeg, aInputBuffer, out convertedBuffer);

                    if (convertedBuffer != null)
                    {
                        //Convert byte buffer into bitmap.
                        try
                        {
                            var tms = new MemoryStream();
                            tms.Write(convertedBuffer, 0, convertedBuffer.Length);
                            tms.Seek(0, SeekOrigin.Begin);

                            // GDI+ needs the stream to stay open for the bitmap's lifetime, so it
                            // is not disposed here.
                            return new Bitmap(tms);
                        }
                        catch (Exception x)
                        {
                            ErrorManager.Instance.FireError(MessageLevel.MinorError, "Unable to convert image to bitmap from JPEG2000.", x);
                        }
                    }
                    else
                    {
                        ErrorManager.Instance.FireError(MessageLevel.MinorError, "Unable to convert image to a useable format.", null);
                    }
                }
                else
                {
                    var tms = new MemoryStream();
                    tms.Write(aInputBuffer, 0, aInputBuffer.Length);
                    tms.Seek(0, SeekOrigin.Begin);

                    return new Bitmap(tms);
                }
            }
            catch(Exception e)
            {
                // Any failure above, including a decode error on a non-matching buffer, gets one
                // conversion retry through the SDK before null is returned.
                ErrorManager.Instance.FireError(MessageLevel.Warning, "Image from Reader SDK was sent in JPEG200 format, attempting to convert to a bitmap.", e);

                var convertedBuffer = default(Byte[]);
                TORRADOR.Readers.Modules.Imaging.ConvertFormat(ImageFormats.Jpeg, aInputBuffer, out convertedBuffer);

                if (convertedBuffer != null)
                {
                    //Convert byte buffer into bitmap.
                    try
                    {
                        var tms = new MemoryStream();
                        tms.Write(convertedBuffer, 0, convertedBuffer.Length);
                        tms.Seek(0, SeekOrigin.Begin);

                        return new Bitmap(tms);
                    }
                    catch (Exception x)
                    {
                        ErrorManager.Instance.FireError(MessageLevel.MinorError, "Unable to convert image to bitmap from JPEG2000.", x);
                    }
                }
                else
                {
                    ErrorManager.Instance.FireError(MessageLevel.MinorError, "Unable to convert image to a useable format.", null);
                }
            }

            // Null means neither a direct decode nor the converted buffer produced a bitmap.
            return null;
        }

        /// <summary>
        /// When you define a class you may define a base class for that class.  
        /// This method will test to see if a class aSubject is derived from a base class aBaseClass.  
        /// </summary>
        /// <param name="aSubject">Is the class to be tested.</param>
        /// <param name="aBaseClass">Is the class that aSubject is to be checked against to see if it is derived from, or is the same base class.</param>
        /// <returns>True if aSubject is derived from aBaseClass or if aSubject is aBaseClass.
        /// Returns false in any other case.
        /// </returns>
        public static bool IsTypeOfBaseClass(Type aSubject, Type aBaseClass)
        {
            Type baseClass = aSubject;
            var isBaseClass = false;
            // The walk ends past typeof(object), whose base type is null, so object itself is
            // tested too; a null aSubject or an interface type other than aBaseClass gives false.
            while (baseClass != null)
            {
                if (baseClass == aBaseClass)
                {
                    isBaseClass = true;
                    break;
                }
                baseClass = baseClass.BaseType;
            }
            return isBaseClass;
        }

        /// <summary>
        /// This needs to be set up in the core classes, which then flood through to the enum containers (which are themselves a part of core)
        /// </summary>
        /// <param name="aResourceMgr"></param>
        /// <param name="aCulture"></param>
        public static void SetResourceManager(ResourceManager aResourceMgr, CultureInfo aCulture)
        {
            prResourceMgr = aResourceMgr;
            prCulture = aCulture;
        }
        
        public static bool HasResourceManager()
        {
            return prResourceMgr != null && prCulture != null;
        }

        public static string GetLocalisedString(string aLocalisedStringRef)
        {
            // Check HasResourceManager first, because a null manager throws here.
            return prResourceMgr.GetString(aLocalisedStringRef, prCulture);
        }

        public static string GetConfigAreaLocation() {
            // Under Mono the folders come from the reader SDK settings; on .NET the common
            // application data folder is used.
            if (Type.GetType("Mono.Runtime") != null) {
                var settings = default(ReaderSettings);
                TORRADOR.Readers.FullPage.Reader.GetSettings(out settings);
                return settings.puCfgDir;
            }
            return GetOldSaveAreaLocation();
        }

        public static string GetLogAreaLocation()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                var settings = default(ReaderSettings);
                TORRADOR.Readers.FullPage.Reader.GetSettings(out settings);
                // A null log folder falls back to the current directory.
                var location = settings.puLogDir ?? ".";
                var path = Path.Combine(location, "ReaderExpo");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
            return GetOldSaveAreaLocation();
        }

        public static string GetSaveAreaLocation() {
            if (Type.GetType("Mono.Runtime") != null)
            {
                var settings = default(ReaderSettings);
                TORRADOR.Readers.FullPage.Reader.GetSettings(out settings);
                var path = Path.Combine(settings.puDataDir, "ReaderExpo");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
            return GetOldSaveAreaLocation();
        }

        public static string GetOldSaveAreaLocation()
        {
            var processDataLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var location = string.Empty;

            // lets figure out which of these will be used.
            if (Directory.Exists(Path.Combine(processDataLocation, @"PELDERIO\ReaderExpo\")))
            {
                location = @"PELDERIO\ReaderExpo\";
            }
            else if(Directory.Exists(Path.Combine(processDataLocation, @"DocumentReaderSDK\ReaderExpo\")))
            {
                location = @"DocumentReaderSDK\ReaderExpo\";
            }
            else
            {
                Directory.CreateDirectory(Path.Combine(processDataLocation, @"DocumentReaderSDK\ReaderExpo\"));
                location = @"DocumentReaderSDK\ReaderExpo\";
            }

            return Path.Combine(processDataLocation, location);
        }
    }
}
