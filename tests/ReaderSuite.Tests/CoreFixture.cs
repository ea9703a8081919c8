// The ONE ReaderExpoCore instance of the test process, shared by every test that needs it.
//
// RULES for tests that use CoreManager (core and scheme developers):
// - CoreManager is a process-wide singleton that cannot be re-created, so no test calls
//   CoreManager.CreateInstance itself: it marks its class [Collection("ReaderStandIn")] and takes
//   CoreFixture in its constructor. The fixture is the collection fixture of "ReaderStandIn", the
//   collection every developer uses for tests touching the reader stand-in, so core tests never
//   run in parallel with those (the core drives the same stand-in); do not declare another
//   [CollectionDefinition("ReaderStandIn")].
// - Run core calls on the core's UI thread: fixture.Ui(() => ...); wait with fixture.WaitFor.
// - Never call CoreManager.Instance.Deinitialise() or ReaderManager.Deinitialise(), nor anything
//   that raises MessageLevel.SeriousError (it ends the process): try those in the example.
// - Leave the core as you found it: deactivate the panels you activated and commit, hide the
//   scheme you showed, put the reader back to Asleep, turn image saving off (Config), empty the
//   window (ClearWindow), take off any Reply you set.
// - The stand-in reader keeps the fixture's reader folder (ReaderDir, its cfg folder CfgDir) for
//   its whole session, whatever TORRADOR_READER_DIR later says; the fixture restores that variable
//   once the core is up.
// - The test-made enums and subclasses below are the caller's part (a front end defines its own).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ReaderExpoCore.Source;
using ReaderExpoCore.Source.Feature;
using ReaderExpoCore.Source.FloatingPanel;
using ReaderExpoCore.Source.FloatingWindow;
using ReaderExpoCore.Source.Interface;
using ReaderExpoCore.Source.Reader;
using ReaderExpoCore.Source.Scheme;
using ReaderExpoCore.Source.Utils;
using TORRADOR.Readers.FullPage;
using ReaderState = ReaderExpoCore.Source.Reader.ReaderState;
using Xunit;
using ErrorEventArgs = ReaderExpoCore.Source.Utils.ErrorEventArgs;

// Windows of several test threads drawing at once crash Mono's libgdiplus/pango now and then, so
// no two test collections run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReaderSuite.Tests
{
    [CollectionDefinition("ReaderStandIn")]
    public class ReaderStandInCollection : ICollectionFixture<CoreFixture>
    {
    }

    public sealed class CoreFixture : IDisposable
    {
        private readonly object prLock = new object();
        private readonly List<InterfaceEventArgs> prEvents = new List<InterfaceEventArgs>();
        private readonly List<ErrorEventArgs> prErrors = new List<ErrorEventArgs>();
        private readonly ManualResetEvent prInitialised = new ManualResetEvent(false);
        private readonly Thread prThread;
        private Exception prInitError;
        private volatile string prStage = "starting the UI thread";

        public CoreFixture()
        {
            ReaderDir = Path.Combine(Path.GetTempPath(), "core-reader-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(ReaderDir, "window"));
            File.WriteAllLines(Path.Combine(ReaderDir, "reader.cfg"), new[] { "Reader=true", "Plugins=PluginA,PluginB" });
            CfgDir = Path.Combine(ReaderDir, "cfg");
            string previousDir = Environment.GetEnvironmentVariable("TORRADOR_READER_DIR");
            Environment.SetEnvironmentVariable("TORRADOR_READER_DIR", ReaderDir);
            Config = new Dictionary<ConfigSetting, object>
            {
                { ConfigSetting.LastUserScheme, "" }, { ConfigSetting.LoggingEnabled, false },
                { ConfigSetting.SaveImages, SaveImages.SaveNone }, { ConfigSetting.SaveImagesLocation, "" },
                { ConfigSetting.LastSaveImagesIndex, 0 }, { ConfigSetting.SaveImagesEncoding, ImageEncoding.PNG }
            };
            prThread = new Thread(() =>
            {
                prStage = "creating the form";
                Form = new Form { Text = "Core tests", Size = new Size(1000, 700) };
                Panel = new Panel { Dock = DockStyle.Fill };
                Form.Controls.Add(Panel);
                Form.Load += (s, e) =>
                {
                    prStage = "creating the core";
                    try
                    {
                        InstanceBeforeCreate = CoreManager.Instance;
                    }
                    catch (CoreNotInitialisedException ex)
                    {
                        NotInitialisedError = ex;
                    }
                    ErrorManager.Instance.ErrorEvent += e2 => { lock (prLock) prErrors.Add(e2); };
                    CoreManager.CreateInstance(Form, Panel, OnInterface, OnInit, s2 => Config[s2], (s2, v) => { Config[s2] = v; return true; }, OnSchemeInit);
                    prStage = "waiting for the reader";
                };
                prStage = "starting the message loop";
                Application.Run(Form);
            });
            prThread.SetApartmentState(ApartmentState.STA);
            prThread.IsBackground = true;
            prThread.Start();
            // The first Mono window of a new machine can take minutes (font caches are built).
            bool ready = prInitialised.WaitOne(TimeSpan.FromMinutes(5)) && WaitFor(() => Events.Any(e => e.Task == TaskType.ReaderStatus && (ReaderState)e.Data == ReaderState.Asleep));
            StartEvents = Events;
            Environment.SetEnvironmentVariable("TORRADOR_READER_DIR", previousDir);
            if (!ready || prInitError != null)
            {
                throw new TimeoutException("ReaderExpoCore did not call InitCallback; last step: " + prStage + ", events: " + string.Join(", ", prEvents.Select(e => e.Data)), prInitError);
            }
        }

        public string ReaderDir { get; private set; }
        public string CfgDir { get; private set; }
        public string WindowDir { get { return Path.Combine(ReaderDir, "window"); } }
        public Form Form { get; private set; }
        public Panel Panel { get; private set; }
        /// <summary>The front end's config, read and written by the config callbacks.</summary>
        public Dictionary<ConfigSetting, object> Config { get; private set; }
        public int InitCount { get; private set; }
        /// <summary>CoreManager.Instance read before CreateInstance: what it threw, or what it gave.</summary>
        public Exception NotInitialisedError { get; private set; }
        public CoreManager InstanceBeforeCreate { get; private set; }
        /// <summary>What the interface got while the core started, up to the reader's Asleep status.</summary>
        public List<InterfaceEventArgs> StartEvents { get; private set; }
        public List<string> SchemeInits = new List<string>();
        /// <summary>What the interface callback returns (e.g. a corrected MRZ); null: nothing.</summary>
        public Func<InterfaceEventArgs, object> Reply;

        public List<InterfaceEventArgs> Events { get { lock (prLock) return new List<InterfaceEventArgs>(prEvents); } }
        public List<ErrorEventArgs> Errors { get { lock (prLock) return new List<ErrorEventArgs>(prErrors); } }

        public void ClearRecords()
        {
            lock (prLock)
            {
                prEvents.Clear();
                prErrors.Clear();
            }
        }

        public T Ui<T>(Func<T> aAction)
        {
            return (T)Form.Invoke(aAction);
        }

        public void Ui(Action aAction)
        {
            Form.Invoke(aAction);
        }

        /// <summary>Waits until aCondition (run on the UI thread) holds.</summary>
        public bool WaitFor(Func<bool> aCondition, int aSeconds = 20)
        {
            return Polling.Until(() => Ui(aCondition), aSeconds);
        }

        /// <summary>Places a document on the window: a small vis.bmp and, when given, codeline.txt.</summary>
        public void PlaceDocument(string aCodeline, Dictionary<string, byte[]> aChip = null)
        {
            ClearWindow();
            using (Bitmap vis = new Bitmap(12, 8))
            {
                using (Graphics g = Graphics.FromImage(vis))
                {
                    g.Clear(Color.SteelBlue);
                }
                vis.Save(Path.Combine(WindowDir, "vis.bmp"), ImageFormat.Bmp);
            }
            if (aCodeline != null)
            {
                File.WriteAllText(Path.Combine(WindowDir, "codeline.txt"), aCodeline);
            }
            if (aChip != null)
            {
                Directory.CreateDirectory(Path.Combine(WindowDir, "chip"));
                foreach (KeyValuePair<string, byte[]> file in aChip)
                {
                    File.WriteAllBytes(Path.Combine(WindowDir, "chip", file.Key), file.Value);
                }
            }
        }

        public void ClearWindow()
        {
            Directory.Delete(WindowDir, true);
            Directory.CreateDirectory(WindowDir);
        }

        private object OnInterface(InterfaceEventArgs aArgs)
        {
            lock (prLock)
            {
                prEvents.Add(aArgs);
            }
            Func<InterfaceEventArgs, object> reply = Reply;
            return reply == null ? null : reply(aArgs);
        }

        /// <summary>
        /// Shows a scheme of aGroups panel groups (tabs when more than one), each holding the test
        /// panels, of which aPanels are its panels (ShowScheme activates them with the features'
        /// default params and commits); the scheme is added when missing. Returns its first
        /// group's panel manager. Hide it with HideScheme.
        /// </summary>
        public FloatingPanelManager ShowCoreScheme(int aGroups, params CorePanels[] aPanels)
        {
            string name = "CoreTest" + string.Concat(aPanels) + (aGroups > 1 ? aGroups.ToString() : "");
            return Ui(() =>
            {
                SchemeManager schemes = CoreManager.Instance.SchemeManager;
                if (!schemes.HasScheme(name))
                {
                    List<EnumContainer> ids = aPanels.Select(p => Ids.Of(p)).ToList();
                    List<PanelDetails> groups = Enumerable.Range(0, aGroups).Select(g => new PanelDetails(g == 0 ? name : name + "-" + g, ids,
                        ids.Select(p => new Point(10 + 320 * p.IntegerValue, 10)).ToList(), new List<Size>())).ToList();
                    schemes.AddScheme(new Scheme(name, "", groups,
                        Keys.None, new List<EnumContainer> { Ids.Of(CoreFeatureParams.VisImage) }, new List<string>(), true));
                }
                Assert.True(schemes.ShowScheme(name));
                return CoreManager.Instance.PanelManager[name];
            });
        }

        /// <summary>Hides the shown scheme and commits its panels' deactivations.</summary>
        public void HideScheme()
        {
            Ui(() =>
            {
                CoreManager.Instance.SchemeManager.HideScheme(null);
                CoreManager.Instance.ReaderManager.CommitSettingChanges();
            });
        }

        private void OnInit()
        {
            try
            {
                InitCount++;
                Form.KeyPreview = true;
                Form.KeyDown += CoreManager.Instance.KeyDownEventHandler;
                CoreManager.Instance.FeatureManager.BuildFeatures(typeof(CoreFeatures));
                AddPanels(CoreManager.Instance.PanelManager[""]);
            }
            catch (Exception ex)
            {
                prInitError = ex;
                throw;
            }
            finally
            {
                prInitialised.Set();
            }
        }

        /// <summary>Adds the test panels to every panel manager of the scheme being shown.</summary>
        private void OnSchemeInit(string aSchemeName)
        {
            SchemeInits.Add(aSchemeName);
            foreach (FloatingPanelManager manager in CoreManager.Instance.PanelManager.Values)
            {
                if (manager.GetAllPanelIDs().Count == 0)
                {
                    AddPanels(manager);
                }
            }
        }

        private static void AddPanels(FloatingPanelManager aManager)
        {
            foreach (FloatingPanel panel in FloatingPanelManager.BuildPanels(typeof(CorePanels)))
            {
                aManager.AddPanel(panel);
            }
        }

        public void Dispose()
        {
            try
            {
                Ui(() => CoreManager.Instance.Deinitialise());
                Thread.Sleep(300);
                Form.Invoke(new Action(Form.Close));
                prThread.Join(TimeSpan.FromSeconds(10));
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Directory.Delete(ReaderDir, true);
            }
            catch (Exception)
            {
            }
        }
    }

    // ---- The caller's part: test-made features and panels ----

    public enum CoreFeatures
    {
        [LocalisedStringRef("Codeline"), InstanceData(typeof(CodelineFeature))] Codeline,
        [LocalisedStringRef("Images"), InstanceData(typeof(ImagesFeature))] Images,
        [LocalisedStringRef("Chip"), InstanceData(typeof(ChipFeature))] Chip
    }

    public enum CoreFeatureParams
    {
        [OnByDefault(true)] VisImage,
        IRImage
    }

    public enum CorePanels
    {
        [LocalisedStringRef("Read"), InstanceData(typeof(ReadPanel))] ReadPanel,
        [LocalisedStringRef("Codeline only"), InstanceData(typeof(CodelinePanel))] CodelinePanel
    }

    public static class Ids
    {
        public static EnumContainer Of(Enum aValue)
        {
            return new EnumContainer(aValue.GetType(), aValue);
        }
    }

    /// <summary>Codeline: puDataToSend.send bit 0x4000 of the stand-in, with progress on.</summary>
    public class CodelineFeature : Feature
    {
        public CodelineFeature() : base(Ids.Of(CoreFeatures.Codeline)) { }
        public override void DoActivation(ref ReaderSettings aSettings, List<EnumContainer> aActiveParams) { aSettings.puDataToSend.send |= 0x4000; aSettings.puDataToSend.progress = 1; }
        public override void DoDeactivation(ref ReaderSettings aSettings) { aSettings.puDataToSend.send &= ~0x4000; }
        public override bool IsDataRelevent(DataType aDataType) { return aDataType == DataType.DTCodeLineUnformatted; }
    }

    /// <summary>Images: vis (0x1, on by default) and IR (0x2) as its params choose.</summary>
    public class ImagesFeature : Feature
    {
        public ImagesFeature() : base(Ids.Of(CoreFeatures.Images), new[] { Ids.Of(CoreFeatureParams.VisImage), Ids.Of(CoreFeatureParams.IRImage) }) { }

        public override void DoActivation(ref ReaderSettings aSettings, List<EnumContainer> aActiveParams)
        {
            aSettings.puDataToSend.send |= (aActiveParams.Contains(Ids.Of(CoreFeatureParams.VisImage)) ? 0x1 : 0) | (aActiveParams.Contains(Ids.Of(CoreFeatureParams.IRImage)) ? 0x2 : 0);
        }

        public override void DoDeactivation(ref ReaderSettings aSettings) { aSettings.puDataToSend.send &= ~0x3; }
        public override bool IsDataRelevent(DataType aDataType) { return aDataType == DataType.DTVis || aDataType == DataType.DTIR; }
    }

    /// <summary>Chip data: DT2DStreamPhoto (0x10), DG1 and DG2 (0x20, 0x40).</summary>
    public class ChipFeature : Feature
    {
        public ChipFeature() : base(Ids.Of(CoreFeatures.Chip)) { }
        public override void DoActivation(ref ReaderSettings aSettings, List<EnumContainer> aActiveParams) { aSettings.puDataToSend.send |= 0x70; }
        public override void DoDeactivation(ref ReaderSettings aSettings) { aSettings.puDataToSend.send &= ~0x70; }
        public override bool IsDataRelevent(DataType aDataType) { return aDataType >= DataType.DT2DStreamPhoto && aDataType <= DataType.DT2DStreamDataComplete2; }
    }

    /// <summary>Shows the codeline and the visible image it receives.</summary>
    public class ReadPanel : FloatingPanel
    {
        private readonly Label prText = new Label { Dock = DockStyle.Top, Height = 40 };
        private readonly PictureBox prImage = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };

        public ReadPanel() : this(CorePanels.ReadPanel, "Read", Ids.Of(CoreFeatures.Codeline), Ids.Of(CoreFeatures.Images), Ids.Of(CoreFeatures.Chip)) { }

        protected ReadPanel(CorePanels aID, string aCaption, params EnumContainer[] aFeatures) : base(Ids.Of(aID), aCaption, Capability.None, aFeatures)
        {
            ContentContainer.Controls.Add(prImage);
            ContentContainer.Controls.Add(prText);
        }

        public string Codeline { get { return prText.Text; } }
        public Image Picture { get { return prImage.Image; } }

        public override void ProcessData(ReaderData aData)
        {
            if (aData.DataType == DataType.DTCodeLineUnformatted)
            {
                prText.Text = aData.Data as string;
            }
            else if (aData.DataType == DataType.DTVis)
            {
                prImage.Image = aData.Data as Bitmap;
            }
        }

        public override void ClearContent()
        {
            base.ClearContent();
            prText.Text = "";
            prImage.Image = null;
        }
    }

    public class CodelinePanel : ReadPanel
    {
        public CodelinePanel() : base(CorePanels.CodelinePanel, "Codeline", Ids.Of(CoreFeatures.Codeline)) { }
    }
}
