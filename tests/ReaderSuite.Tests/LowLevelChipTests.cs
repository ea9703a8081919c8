/*
 * Checks that MainForm reads a document's chip once it has the codeline. Each test lays out a
 * codeline and, if wanted, chip files in a temporary reader folder that TORRADOR_READER_DIR points
 * at. It then opens MainForm in a FormHarness, clicks Initialise and ReadDocument, and checks the
 * photo box, the output box and the errors the reader reports. xUnit makes a new instance for each
 * test, so the constructor builds a separate folder per test and Dispose shuts the reader modules,
 * restores the variable and deletes that folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using LowLevelExample.NET;
using TORRADOR.Readers;
using Xunit;

namespace ReaderSuite.Tests
{
    /// <summary>LowLevelExample.NET reads the RF chip after the codeline (issue 4).</summary>
    [Collection("ReaderStandIn")]
    public class LowLevelChipTests : IDisposable
    {
        private const string PassportMrz = "P<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<\nL898902C36UTO7408122F1204159ZE184226B<<<<<10";
        private const string LicenceMrz = "I<UTOD231458907<<<<<<<<<<<<<<<\n7408122F1204159UTO<<<<<<<<<<<6\nERIKSSON<<ANNA<MARIA<<<<<<<<<<";
        /// <summary>
        /// Saved before the constructor changes the variable, so Dispose can put it back even when
        /// it was null.
        /// </summary>
        private readonly string prOldReaderDir = Environment.GetEnvironmentVariable("TORRADOR_READER_DIR");
        private readonly string prReaderDir = Path.Combine(Path.GetTempPath(), "chip-test-" + Guid.NewGuid().ToString("N"));

        public LowLevelChipTests()
        {
            Directory.CreateDirectory(Path.Combine(prReaderDir, "window"));
            // Turns the RF antenna on; the doc read tests show that with RFAntenna=false the form
            // drops its RF Data tab.
            File.WriteAllText(Path.Combine(prReaderDir, "reader.cfg"), "RFAntenna=true\n");
            // Blank 64x40 visible and IR images stand for the page. They differ in size from the
            // 40x32 chip photo, so a size check can tell the two apart.
            using (Bitmap side = new Bitmap(64, 40))
            {
                side.Save(Path.Combine(prReaderDir, "window", "vis.bmp"), ImageFormat.Bmp);
                side.Save(Path.Combine(prReaderDir, "window", "ir.bmp"), ImageFormat.Bmp);
            }
            // Set last, once the folder is complete, because the reader finds its folder through
            // this variable.
            Environment.SetEnvironmentVariable("TORRADOR_READER_DIR", prReaderDir);
        }

        public void Dispose()
        {
            // The modules are shut before the folder is deleted, so they stop using it first.
            TORRADOR.Readers.Modules.RF.Shutdown();
            TORRADOR.Readers.Modules.Camera.Shutdown();
            TORRADOR.Readers.Modules.Imaging.Shutdown();
            TORRADOR.Readers.Modules.Reader.ShutdownLogging();
            Environment.SetEnvironmentVariable("TORRADOR_READER_DIR", prOldReaderDir);
            Directory.Delete(prReaderDir, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PassportChipShowsItsPhotoAndMrz(bool aJpeg2000)
        {
            // DG1 repeats the codeline's MRZ, so the chip matches the codeline. The photo goes in
            // DG2 as JPEG, or as JPEG 2000 when aJpeg2000 is true.
            Document(PassportMrz, new Dictionary<string, string> { { "DG1", PassportMrz } }, "DG2", aJpeg2000);
            using (var harness = Read())
            {
                Assert.True(harness.WaitFor(() => harness.Field<PictureBox>("RFPhotoImage").Image != null), "no photo");
                // 40x32 is the chip photo's size, not the window images' 64x40, so this proves
                // that the picture shown came from the chip.
                Assert.Equal(new Size(40, 32), harness.Ui(() => harness.Field<PictureBox>("RFPhotoImage").Image.Size));
                // The output box joins the MRZ lines with \r, where the constant joins them with
                // \n.
                Assert.True(harness.WaitFor(() => harness.Field<TextBox>("txtUHFOutput").Text.Contains("DG1 MRZ: " + PassportMrz.Replace("\n", "\r"))));
                Assert.Equal("", harness.TakeMessageBox(0));
            }
        }

        [Fact]
        public void LicenceChipIsReadAfterSelectingTheApplication()
        {
            // For a licence chip, the MRZ file repeats the three-line codeline, EF_DG1 holds
            // key=value lines and the photo goes in EF_DG6.
            Document(LicenceMrz, new Dictionary<string, string> { { "MRZ", LicenceMrz }, { "EF_DG1", "surname=ERIKSSON\nlicenceNumber=D23145890" } }, "EF_DG6", false);
            using (var harness = Read())
            {
                Assert.True(harness.WaitFor(() => harness.Field<PictureBox>("RFPhotoImage").Image != null), "no photo");
                Assert.Equal(new Size(40, 32), harness.Ui(() => harness.Field<PictureBox>("RFPhotoImage").Image.Size));
            }
        }

        [Theory]
        [InlineData(true, ErrorCode.E_BAC_FAILED)]
        [InlineData(false, ErrorCode.E_NO_DOCUMENT)]
        public void CodelineNotMatchingOrNoChipShowsNoPhoto(bool aChip, ErrorCode aExpected)
        {
            // The chip was made for another expiry date (and check digit) than the codeline's
            string chipMrz = PassportMrz.Replace("1204159", "1305177");
            // With aChip false no chip folder is made and E_NO_DOCUMENT is expected. With aChip
            // true the chip's DG1 disagrees with the codeline and E_BAC_FAILED is expected.
            Document(PassportMrz, aChip ? new Dictionary<string, string> { { "DG1", chipMrz } } : null, "DG2", false);
            using (var harness = new FormHarness<MainForm>(() => new MainForm()))
            {
                harness.Click("Initialise");
                // Watch the errors the reader reports on their way to MainForm's own handler
                var errors = new List<ErrorCode>();
                // MainForm's own ErrorDelegate is read by reflection so that the wrapper below can
                // still pass every error on to it.
                ErrorDelegate formHandler = harness.Field<ErrorDelegate>("theErrorCallback");
                // The list is locked because WaitFor reads it on the form's thread, while the
                // reader calls this handler from whatever thread it reports on.
                TORRADOR.Readers.Modules.Reader.SetErrorHandler((code, message) => { lock (errors) errors.Add(code); formHandler(code, message); }, IntPtr.Zero);
                harness.Click("ReadDocument");
                Assert.True(harness.WaitFor(() => { lock (errors) return errors.Contains(aExpected); }), "no " + aExpected);
                // The codeline is still shown in full; only the chip part of the read comes to
                // nothing.
                Assert.Equal(PassportMrz, harness.Ui(() => harness.Field<Label>("Codeline").Text));
                Assert.Null(harness.Ui(() => harness.Field<PictureBox>("RFPhotoImage").Image));
                Assert.DoesNotContain("DG1 MRZ", harness.Ui(() => harness.Field<TextBox>("txtUHFOutput").Text));
            }
        }

        /// <summary>Puts a document on the window: its codeline and, unless aChipFiles is null, its chip with a 40x32 photo.</summary>
        private void Document(string aCodeline, Dictionary<string, string> aChipFiles, string aPhotoFile, bool aJpeg2000)
        {
            File.WriteAllText(Path.Combine(prReaderDir, "window", "codeline.txt"), aCodeline + "\n");
            if (aChipFiles == null)
            {
                return;
            }
            string chip = Path.Combine(prReaderDir, "window", "chip");
            Directory.CreateDirectory(chip);
            foreach (KeyValuePair<string, string> file in aChipFiles)
            {
                File.WriteAllText(Path.Combine(chip, file.Key), file.Value + "\n");
            }
            // A flat-coloured 40x32 photo, because its size is all the tests check.
            using (Bitmap photo = new Bitmap(40, 32, PixelFormat.Format24bppRgb))
            {
                using (Graphics graphics = Graphics.FromImage(photo))
                {
                    graphics.Clear(Color.SteelBlue);
                }
                // The JPEG is written straight to the chip file name, which has no extension. For
                // JPEG 2000, a BMP named aPhotoFile.bmp is saved first for opj_compress to read.
                photo.Save(Path.Combine(chip, aPhotoFile + (aJpeg2000 ? ".bmp" : "")), aJpeg2000 ? ImageFormat.Bmp : ImageFormat.Jpeg);
            }
            if (aJpeg2000)
            {
                string bmp = Path.Combine(chip, aPhotoFile + ".bmp");
                using (Process compress = Process.Start(new ProcessStartInfo("opj_compress", "-n 3 -i " + bmp + " -o " + bmp + ".jp2") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    // Output is read to the end before WaitForExit, so a full redirected pipe
                    // cannot block the tool and the wait together.
                    compress.StandardOutput.ReadToEnd();
                    compress.WaitForExit();
                }
                // The .jp2 result takes the extension-less chip file name, as in the JPEG case,
                // and the BMP is removed.
                File.Move(bmp + ".jp2", Path.Combine(chip, aPhotoFile));
                File.Delete(bmp);
            }
        }

        /// <summary>Opens MainForm, initialises it and reads the document on the window.</summary>
        private static FormHarness<MainForm> Read()
        {
            // Each Click returns only after its button handler has run, so ReadDocument is clicked
            // on an initialised reader. The read may still be running when the harness is
            // returned, which is why callers use WaitFor.
            var harness = new FormHarness<MainForm>(() => new MainForm());
            harness.Click("Initialise");
            harness.Click("ReadDocument");
            return harness;
        }
    }
}
