// Stand-in for the reader SDK's image conversion (Imaging.ConvertFormat). JPEG 2000 is decoded by
// OpenJPEG's opj_decompress (Debian package libopenjp2-tools); System.Drawing reads the other
// formats and writes the result.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using TORRADOR.Readers.FullPage;
using DrawingFormat = System.Drawing.Imaging.ImageFormat;

namespace TORRADOR.Readers.Modules
{
    public static partial class Imaging
    {
        /// <summary>Converts aInput to aFormat; aOutput is null when it cannot.</summary>
        public static ErrorCode ConvertFormat(ImageFormats aFormat, byte[] aInput, out byte[] aOutput)
        {
            aOutput = null;
            DrawingFormat target = aFormat == ImageFormats.Jpeg ? DrawingFormat.Jpeg
                : aFormat == ImageFormats.Png ? DrawingFormat.Png
                : aFormat == ImageFormats.Bmp ? DrawingFormat.Bmp : null;
            if (target == null || aInput == null || aInput.Length == 0)
            {
                return ErrorCode.E_INVALID_PARAMETER;
            }
            try
            {
                string extension = Jp2Extension(aInput);
                byte[] readable = extension == null ? aInput : DecodeJpeg2000(aInput, extension);
                if (readable == null)
                {
                    return ErrorCode.E_CONVERSION;
                }
                using (Bitmap image = new Bitmap(new MemoryStream(readable)))
                using (MemoryStream output = new MemoryStream())
                {
                    image.Save(output, target);
                    aOutput = output.ToArray();
                }
                return ErrorCode.SUCCESS;
            }
            catch (Exception ex)
            {
                StandIn.Log("ConvertFormat: " + ex.Message);
                return ErrorCode.E_CONVERSION;
            }
        }

        /// <summary>
        /// ".jp2" for a JP2 file (its signature box), ".j2k" for a raw codestream (SOC then SIZ
        /// marker), null for anything else.
        /// </summary>
        private static string Jp2Extension(byte[] aData)
        {
            if (aData.Length >= 12 && aData[3] == 0x0C && aData[4] == 0x6A && aData[5] == 0x50 && aData[6] == 0x20 && aData[7] == 0x20)
            {
                return ".jp2";
            }
            if (aData.Length >= 4 && aData[0] == 0xFF && aData[1] == 0x4F && aData[2] == 0xFF && aData[3] == 0x51)
            {
                return ".j2k";
            }
            return null;
        }

        /// <summary>Decodes JPEG 2000 to BMP bytes with opj_decompress; null when it fails.</summary>
        private static byte[] DecodeJpeg2000(byte[] aData, string aExtension)
        {
            string dir = Path.Combine(Path.GetTempPath(), "torrador-opj-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string input = Path.Combine(dir, "in" + aExtension);
                string output = Path.Combine(dir, "out.bmp");
                File.WriteAllBytes(input, aData);
                ProcessStartInfo start = new ProcessStartInfo("opj_decompress", "-quiet -i \"" + input + "\" -o \"" + output + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(start))
                {
                    process.StandardOutput.ReadToEndAsync();
                    string errors = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0 || !File.Exists(output))
                    {
                        StandIn.Log("opj_decompress failed: " + errors);
                        return null;
                    }
                }
                return File.ReadAllBytes(output);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
