using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LowLevelExample.NET;
using TORRADOR.Readers.Modules;
using Xunit;

namespace ReaderSuite.Tests
{
    /// <summary>LowLevelExample's Doc Read tab on the reader stand-in, on documents made here.</summary>
    [Collection("ReaderStandIn")]
    public class LowLevelDocReadTests
    {
        private const string Passport = "P<UTOTEST<<ONE<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<\rT123456784UTO8001011M3001014<<<<<<<<<<<<<<06";
        private const string Passport2 = "P<UTOTEST<<TWO<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<\rT765432108UTO9002022F3102021<<<<<<<<<<<<<<02";

        /// <summary>Runs aTest on a MainForm over a new reader folder with aSettings (null: no reader.cfg).</summary>
        private static void WithReader(string aSettings, Action<FormHarness<MainForm>, string> aTest)
        {
            string reader = Path.Combine(Path.GetTempPath(), "docread-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(reader, "window"));
            if (aSettings != null)
            {
                File.WriteAllText(Path.Combine(reader, "reader.cfg"), aSettings);
            }
            string saved = Environment.GetEnvironmentVariable("TORRADOR_READER_DIR");
            Environment.SetEnvironmentVariable("TORRADOR_READER_DIR", reader);
            try
            {
                using (var harness = new FormHarness<MainForm>(() => new MainForm()))
                {
                    aTest(harness, reader);
                }
            }
            finally
            {
                Camera.Shutdown();
                Imaging.Shutdown();
                Reader.ShutdownLogging();
                Environment.SetEnvironmentVariable("TORRADOR_READER_DIR", saved);
                Directory.Delete(reader, true);
            }
        }

        /// <summary>Puts one side of a document on the window: its visible image in aColour, its IR image and codeline.</summary>
        private static void Place(string aReader, int aSide, Color aColour, string aCodeline)
        {
            string side = aSide == 2 ? "2" : "";
            foreach (string light in new[] { "vis", "ir" })
            {
                using (var image = new Bitmap(20, 13))
                {
                    using (Graphics graphics = Graphics.FromImage(image))
                    {
                        graphics.Clear(light == "vis" ? aColour : Color.Gray);
                    }
                    image.Save(Path.Combine(aReader, "window", light + side + ".bmp"), ImageFormat.Bmp);
                }
            }
            if (aCodeline != null)
            {
                File.WriteAllText(Path.Combine(aReader, "window", "codeline" + side + ".txt"), aCodeline.Replace('\r', '\n'));
            }
        }

        private static bool Shows(FormHarness<MainForm> aHarness, string aBox, Color aColour)
        {
            Bitmap image = (Bitmap)aHarness.Field<PictureBox>(aBox).Image;
            return image != null && image.GetPixel(1, 1).ToArgb() == aColour.ToArgb();
        }

        private static string Codeline(FormHarness<MainForm> aHarness)
        {
            return aHarness.Field<Label>("Codeline").Text;
        }

        [Fact]
        public void ReadDocumentShowsTheVisibleImageAndTheCodelineOfTheDocumentOnTheWindow()
        {
            WithReader("SplitImage=false\n", (harness, reader) =>
            {
                harness.Click("Initialise");
                harness.Click("ReadDocument");
                Thread.Sleep(300);
                Assert.Equal("", Codeline(harness));
                Place(reader, 1, Color.Red, Passport);
                Assert.True(harness.WaitFor(() => Codeline(harness) == Passport.Replace('\r', '\n') && Shows(harness, "VisibleImage", Color.Red)));

                Directory.Delete(Path.Combine(reader, "window"), true);
                Directory.CreateDirectory(Path.Combine(reader, "window"));
                Place(reader, 1, Color.Blue, Passport2);
                harness.Click("ReadDocument");
                Assert.True(harness.WaitFor(() => Codeline(harness) == Passport2.Replace('\r', '\n') && Shows(harness, "VisibleImage", Color.Blue)));
            });
        }
    }
}
