using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ReaderExpoCore.Source;
using ReaderExpoCore.Source.FloatingPanel;
using ReaderExpoCore.Source.FloatingWindow;
using ReaderExpoCore.Source.Interface;
using ReaderExpoCore.Source.Reader;
using ReaderExpoCore.Source.Utils;
using TORRADOR.Readers.FullPage;
using Xunit;
using FullPageReader = TORRADOR.Readers.FullPage.Reader;
using ReaderState = ReaderExpoCore.Source.Reader.ReaderState;

namespace ReaderSuite.Tests
{
    /// <summary>ReaderExpoCore's jobs through the one shared core (see CoreFixture).</summary>
    [Collection("ReaderStandIn")]
    public class CoreTests
    {
        /// <summary>
        /// Its two lines are joined by '\n'; the panel and CODELINE.TXT get the codeline back with
        /// '\r' in its place, as the asserts below expect.
        /// </summary>
        private const string Mrz = "P<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<\nL898902C36UTO7408122F1204159ZE184226B<<<<<10";
        private readonly CoreFixture prCore;

        public CoreTests(CoreFixture aCore)
        {
            prCore = aCore;
        }

        private ReaderManager Reader { get { return CoreManager.Instance.ReaderManager; } }

        private static DataToSend Sent()
        {
            ReaderSettings settings;
            FullPageReader.GetSettings(out settings);
            return settings.puDataToSend;
        }

        /// <summary>
        /// Works on a copy of the recorded events; the cast throws if an event of that task carries
        /// another type of Data.
        /// </summary>
        private List<T> Recorded<T>(TaskType aTask)
        {
            return prCore.Events.Where(e => e.Task == aTask).Select(e => (T)e.Data).ToList();
        }

        /// <summary>Enables the reader (or reads again) and waits until the read is over.</summary>
        private void Read(Action aStart)
        {
            // Clearing first means the wait sees only this read's events; otherwise an earlier
            // read's eOnEndOfDocumentData would end the wait at once.
            prCore.ClearRecords();
            prCore.Ui(aStart);
            // The read is over only when the end-of-data event has arrived, ReadingData has been
            // passed through, and the latest status is Enabled again.
            Assert.True(prCore.WaitFor(() => Recorded<EventCode>(TaskType.ReaderEvent).Contains(EventCode.eOnEndOfDocumentData)
                && Recorded<ReaderState>(TaskType.ReaderStatus).LastOrDefault() == ReaderState.Enabled
                && Recorded<ReaderState>(TaskType.ReaderStatus).Contains(ReaderState.ReadingData)), "no read");
        }

        /// <summary>
        /// With aGroups above 1 the scheme has tab groups; the panel comes from the first group's
        /// manager.
        /// </summary>
        private ReadPanel ShowReadPanel(int aGroups = 1)
        {
            FloatingPanelManager panels = prCore.ShowCoreScheme(aGroups, CorePanels.ReadPanel);
            ReadPanel panel = prCore.Ui(() => (ReadPanel)panels.GetPanel(Ids.Of(CorePanels.ReadPanel)));
            Assert.True(prCore.WaitFor(() => panel.Visible), "panel not shown");
            return panel;
        }

        /// <summary>
        /// Restores what the fixture's rules ask for: reader Asleep, empty window, scheme hidden
        /// with its panel deactivations committed.
        /// </summary>
        private void Tidy()
        {
            prCore.Ui(() => Reader.ChangeReaderState(ReaderState.Asleep));
            prCore.ClearWindow();
            prCore.HideScheme();
        }

        [Fact]
        public void StartGoesThroughInitialisingToAsleepAndBuildsTheManagersOnce()
        {
            // The fixture read CoreManager.Instance before CreateInstance; InitCount of 1 shows
            // OnInit ran once for the whole shared fixture.
            Assert.IsType<CoreNotInitialisedException>(prCore.NotInitialisedError);
            Assert.Equal(1, prCore.InitCount);
            Assert.Equal(new[] { ReaderState.Initialising, ReaderState.Shutdown, ReaderState.Asleep },
                prCore.StartEvents.Where(e => e.Task == TaskType.ReaderStatus).Select(e => (ReaderState)e.Data).ToArray());
            // Even with every argument null, a second CreateInstance only throws
            // CoreAlreadyInitialisedException.
            Assert.Throws<CoreAlreadyInitialisedException>(() => CoreManager.CreateInstance(null, null, null, null, null, null, null));
            CoreManager core = CoreManager.Instance;
            Assert.NotNull(core.SchemeManager);
            Assert.NotNull(core.HotkeyManager);
            Assert.NotNull(core.DialogueManager);
            Assert.True(core.FeatureManager.HasFeature(Ids.Of(CoreFeatures.Images)));
        }

        [Fact]
        public void PanelFeaturesReachTheReaderOnCommitAndTheLastDeactivationTakesTheirBitsOff()
        {
            // No panels and one group give the scheme name "CoreTest", which keys
            // FloatingWindowManager below.
            FloatingPanelManager panels = prCore.ShowCoreScheme(1);
            List<int> committed = new List<int>();
            FloatingWindow window = prCore.Ui(() => new FloatingWindow(99, "Window", Capability.None));
            FloatingWindow removed = prCore.Ui(() => new FloatingWindow(98, "Removed", Capability.None));
            try
            {
                prCore.Ui(() =>
                {
                    CoreManager.Instance.FloatingWindowManager["CoreTest"].AddFloatingWindow(window);
                    CoreManager.Instance.FloatingWindowManager["CoreTest"].ActivateFloatingWindow(99);
                    // An active window that is removed leaves the panel.
                    CoreManager.Instance.FloatingWindowManager["CoreTest"].AddFloatingWindow(removed);
                    CoreManager.Instance.FloatingWindowManager["CoreTest"].ActivateFloatingWindow(98);
                    CoreManager.Instance.FloatingWindowManager["CoreTest"].RemoveFloatingWindow(98);
                    // Removing the active window 98 takes it off the panel.
                    Assert.Null(removed.Parent);
                });
                prCore.Ui(() =>
                {
                    // Records the send bits of each commit; reset to null in finally.
                    Reader.OnSettingsCommitted = s => committed.Add(s.puDataToSend.send);
                    int before = Sent().send;
                    // Only IRImage is passed, so Images sets 0x2 and not VisImage's 0x1; Codeline
                    // adds 0x4000 and Chip 0x70.
                    panels.ActivatePanel(Ids.Of(CorePanels.ReadPanel), new Point(0, 0), new List<EnumContainer> { Ids.Of(CoreFeatureParams.IRImage) });
                    panels.ActivatePanel(Ids.Of(CorePanels.CodelinePanel), new Point(300, 0), null);
                    // Activation alone leaves the reader untouched until CommitSettingChanges.
                    Assert.Equal(before, Sent().send);
                    Assert.True(Reader.CommitSettingChanges());
                    // 0x4073 masks every bit the test features use (0x4000|0x70|0x3);
                    // 0x4000+0x70+0x2 gives 0x4072.
                    Assert.Equal(0x4072, Sent().send & 0x4073);
                    Assert.Equal(Sent().send, committed.Last());

                    // CodelinePanel still uses Codeline, so only the Images and Chip bits go off,
                    // leaving 0x4000.
                    panels.DeactivatePanel(Ids.Of(CorePanels.ReadPanel));
                    Assert.True(Reader.CommitSettingChanges());
                    Assert.Equal(0x4000, Sent().send & 0x4073);
                    panels.DeactivatePanel(Ids.Of(CorePanels.CodelinePanel));
                    Assert.True(Reader.CommitSettingChanges());
                    Assert.Equal(0, Sent().send & 0x4073);
                    // One entry per commit: three commits.
                    Assert.Equal(3, committed.Count);
                });
            }
            finally
            {
                prCore.Ui(() => Reader.OnSettingsCommitted = null);
                prCore.HideScheme();
            }
            // Hiding the scheme also detaches window 99.
            Assert.Null(prCore.Ui(() => window.Parent));
            // A container of a known enum is expected to give "IRImage" after GetEnumValue, while
            // one whose type name cannot be found keeps "No.Such.Enum".
            EnumContainer param = Ids.Of(CoreFeatureParams.IRImage);
            param.GetEnumValue();
            Assert.Equal("IRImage", param.EnumTypeString);
            EnumContainer unknown = new EnumContainer("No.Such.Enum", "IRImage", 1);
            unknown.GetEnumValue();
            Assert.Equal("No.Such.Enum", unknown.EnumTypeString);
        }

        [Fact]
        public void ReadShowsCodelineImageAndTimeAndSpaceClearsAndForceReadReadsAgain()
        {
            ReadPanel panel = ShowReadPanel();
            try
            {
                prCore.PlaceDocument(Mrz);
                Read(() => Reader.ChangeReaderState(ReaderState.Enabled));
                Assert.Equal(Mrz.Replace('\n', '\r'), prCore.Ui(() => panel.Codeline));
                // 12 is the width of the bitmap PlaceDocument writes.
                Assert.Equal(12, prCore.Ui(() => panel.Picture.Width));
                // The read time goes in the sub-caption, e.g. "2 Seconds" or "0.75 Seconds".
                Assert.Matches(@"^\d+(\.\d+)? Seconds$", prCore.Ui(() => panel.SubCaption));
                Assert.Equal(new[] { EventCode.eOnDocFound, EventCode.eReaderStateChange, EventCode.eOnStartOfDocumentData, EventCode.eOnEndOfDocumentData, EventCode.eReaderStateChange },
                    Recorded<EventCode>(TaskType.ReaderEvent).SkipWhile(e => e != EventCode.eOnDocFound).ToArray());
                // Progress reports arrive because CodelineFeature sets progress to 1.
                Assert.Equal(100, Recorded<int>(TaskType.ReadProgress).Last());

                // Space goes through the core's key handler, which clears the panel via
                // ClearContent.
                prCore.Ui(() => CoreManager.Instance.KeyDownEventHandler(prCore.Form, new KeyEventArgs(Keys.Space)));
                Assert.Equal("", prCore.Ui(() => panel.Codeline));
                Assert.Null(prCore.Ui(() => panel.Picture));

                // The document is still on the window, so ForceRead reads it again.
                Read(() => Reader.ForceRead());
                Assert.Equal(Mrz.Replace('\n', '\r'), prCore.Ui(() => panel.Codeline));

                // ReadingData cannot be requested directly; the refusal arrives as a Warning, not
                // as a process-ending SeriousError.
                prCore.Ui(() => Reader.ChangeReaderState(ReaderState.ReadingData));
                Assert.Contains(prCore.Errors, e => e.MessageLevel == MessageLevel.Warning && e.ErrorMessage == "Unable to change reader to requested state.");
            }
            finally
            {
                Tidy();
            }
        }

        [Fact]
        public void SaveLastWritesTheReadsFilesAndSaveAllNumbersThemPerDocument()
        {
            // Kept under ReaderDir, so the fixture's Dispose deletes it.
            string dir = Path.Combine(prCore.ReaderDir, "saved");
            byte[] photo = Jpeg2000(7, 9);
            // Two panel groups, as in the example's Tabs scheme: SaveAll still counts one a document.
            ShowReadPanel(2);
            try
            {
                prCore.PlaceDocument(Mrz, new Dictionary<string, byte[]> { { "DG1", Encoding.ASCII.GetBytes(Mrz) }, { "DG2", photo } });
                prCore.Ui(() =>
                {
                    // SaveLast writes fixed names with no number; images use Config's PNG
                    // encoding.
                    Reader.EnableSaveImages(SaveImages.SaveLast);
                    Reader.SetSaveImageLocation(dir);
                });
                Read(() => Reader.ChangeReaderState(ReaderState.Enabled));
                using (Bitmap vis = new Bitmap(Path.Combine(dir, "IMAGEVIS.PNG")))
                {
                    Assert.Equal(12, vis.Width);
                }
                Assert.Equal(Mrz.Replace('\n', '\r'), File.ReadAllText(Path.Combine(dir, "CODELINE.TXT")));
                Assert.Equal(Encoding.ASCII.GetBytes(Mrz), File.ReadAllBytes(Path.Combine(dir, "SCDG1.BIN")));
                Assert.Equal(photo, File.ReadAllBytes(Path.Combine(dir, "SCDG2.BIN")));
                // The JPEG 2000 DG2 is stored raw and also converted to a PNG of its 7x9 size.
                using (Bitmap converted = new Bitmap(Path.Combine(dir, "SCDG2_PHOTO.PNG")))
                {
                    Assert.Equal(new Size(7, 9), converted.Size);
                }

                // The core reads these settings through the fixture's Config callbacks; with index
                // 6 the next two reads are numbered 007 and 008, and the index ends at 8.
                prCore.Config[ConfigSetting.SaveImages] = SaveImages.SaveAll;
                prCore.Config[ConfigSetting.SaveImagesEncoding] = ImageEncoding.JPEG;
                prCore.Config[ConfigSetting.LastSaveImagesIndex] = 6;
                prCore.Ui(() => Reader.EnableSaveImages(SaveImages.SaveAll));
                Read(() => Reader.ForceRead());
                Read(() => Reader.ForceRead());
                foreach (string file in new[] { "007-IMAGEVIS.JPG", "007-CODELINE.TXT", "007-SCDG1.BIN", "008-IMAGEVIS.JPG" })
                {
                    Assert.True(File.Exists(Path.Combine(dir, file)), file);
                }
                Assert.Equal(8, prCore.Config[ConfigSetting.LastSaveImagesIndex]);
            }
            finally
            {
                // Puts saving and encoding back as the fixture's rules require.
                prCore.Ui(() => Reader.EnableSaveImages(SaveImages.SaveNone));
                prCore.Config[ConfigSetting.SaveImages] = SaveImages.SaveNone;
                prCore.Config[ConfigSetting.SaveImagesEncoding] = ImageEncoding.PNG;
                Tidy();
            }
        }

        /// <summary>A JPEG 2000 (JP2) picture of the given size, made by OpenJPEG's opj_compress.</summary>
        private byte[] Jpeg2000(int aWidth, int aHeight)
        {
            // Both files go in ReaderDir; opj_compress must be found on PATH because
            // UseShellExecute is false.
            string bmp = Path.Combine(prCore.ReaderDir, "photo.bmp");
            string jp2 = Path.Combine(prCore.ReaderDir, "photo.jp2");
            using (Bitmap picture = new Bitmap(aWidth, aHeight, PixelFormat.Format24bppRgb))
            {
                picture.Save(bmp, ImageFormat.Bmp);
            }
            Process.Start(new ProcessStartInfo("opj_compress", "-n 1 -i " + bmp + " -o " + jp2) { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
            return File.ReadAllBytes(jp2);
        }

        [Fact]
        public void UpkeepPluginsLoggingResetSavingAndMrzCorrection()
        {
            // The reader logs under the fixture's ReaderDir.
            string sdkLog = Path.Combine(prCore.ReaderDir, "data", "ReaderExpo", "ReaderExpo-SDK.log");
            string appLog = Path.Combine(prCore.ReaderDir, "log", "ReaderExpo", "ReaderExpo-App.log");
            // The plugin list comes from reader.cfg, which the fixture wrote.
            Assert.Equal(new[] { "PluginA", "PluginB" }, prCore.Ui(() => Reader.GetPluginList()));
            prCore.Ui(() => Reader.SetLoggingEnabled(true));
            try
            {
                prCore.Ui(() =>
                {
                    // The order is checked in the log: B is enabled and later disabled, and the
                    // Initialising request is refused and logged to the app log.
                    Reader.EnablePlugins(new List<string> { "PluginB" });
                    Reader.DisableAllPlugins();
                    Reader.SaveReaderSettings();
                    Reader.ChangeReaderState(ReaderState.Initialising);
                });
                string log = File.ReadAllText(sdkLog);
                Assert.Contains("Plugin PluginB enabled", log);
                Assert.Contains("Plugin PluginA disabled", log);
                Assert.True(log.IndexOf("Plugin PluginB disabled") > log.IndexOf("Plugin PluginB enabled"));
                Assert.True(File.Exists(Path.Combine(prCore.CfgDir, FullPageReader.SavedSettingsFileName)));
                Assert.Contains("Unable to change reader to requested state.", File.ReadAllText(appLog));

                prCore.ClearRecords();
                // ResetReader is expected to raise eDeviceReset and leave send at 0x4000 with
                // progress 1.
                prCore.Ui(() => Reader.ResetReader());
                Assert.True(prCore.WaitFor(() => Recorded<EventCode>(TaskType.ReaderEvent).Contains(EventCode.eDeviceReset)));
                Assert.Equal(0x4000, Sent().send);
                Assert.Equal(1, Sent().progress);

                string[] lines = { "P<UTO ERIKSSON", "L898902C36", "" };
                // With no Reply the interface callback returns null, and the lines stay as they
                // were.
                prCore.Ui(() => Reader.MrzCorrection(ref lines[0], ref lines[1], ref lines[2], 2));
                Assert.Equal("P<UTO ERIKSSON", lines[0]);
                prCore.Reply = a => a.Task != TaskType.MRZCorrection ? null
                    : new MRZ(((MRZ)a.Data).Line1.Replace(' ', '<'), ((MRZ)a.Data).Line2 + "<", "", ((MRZ)a.Data).Lines);
                prCore.Ui(() => Reader.MrzCorrection(ref lines[0], ref lines[1], ref lines[2], 2));
                Assert.Equal(new[] { "P<UTO<ERIKSSON", "L898902C36<", "" }, lines);
            }
            finally
            {
                // Takes off the Reply and turns logging off for the next tests.
                prCore.Reply = null;
                prCore.Ui(() => Reader.SetLoggingEnabled(false));
            }
        }
    }
}
