// A small front end for ReaderExpoCore: a Form with a Panel handed to CoreManager.CreateInstance,
// the interface callback shown in a status line, config callbacks over a dictionary (start-up
// arguments Name=Value set it, e.g. SaveImages=SaveLast SaveImagesLocation=/tmp/out), and an
// InitCallback that builds its feature and panel, loads its schemes, shows one and enables the reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ReaderExpoCore.Source;
using ReaderExpoCore.Source.FloatingPanel;
using ReaderExpoCore.Source.Interface;
using ReaderExpoCore.Source.Reader;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoExample
{
    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] aArgs)
        {
            // Blocks until the form is closed.
            Application.Run(new ExampleForm(aArgs));
        }
    }

    public class ExampleForm : Form
    {
        private readonly Panel prPanel = new Panel { Dock = DockStyle.Fill, BackColor = System.Drawing.Color.FromArgb(62, 70, 73) };
        private readonly Label prStatus = new Label { Dock = DockStyle.Bottom, Height = 22, Text = "Reader: Shutdown" };
        /// <summary>
        /// Only these six settings can be set from the arguments or read by the core. Each initial
        /// value also fixes the type an argument for that key is converted to.
        /// </summary>
        private readonly Dictionary<ConfigSetting, object> prConfig = new Dictionary<ConfigSetting, object>
        {
            { ConfigSetting.LastUserScheme, "" }, { ConfigSetting.LoggingEnabled, false },
            { ConfigSetting.SaveImages, SaveImages.SaveNone }, { ConfigSetting.SaveImagesLocation, "" },
            { ConfigSetting.LastSaveImagesIndex, 0 }, { ConfigSetting.SaveImagesEncoding, ImageEncoding.PNG }
        };
        /// <summary>
        /// The three parts are kept separately so that every interface callback can rebuild the
        /// whole status line.
        /// </summary>
        private string prReaderStatus = "Shutdown", prProgress = "", prEvent = "";

        public ExampleForm(string[] aArgs)
        {
            // Each argument is split at its first '=' only, so "SaveImagesLocation=/a=b" keeps
            // "/a=b". Arguments without '=' are skipped.
            foreach (string[] pair in aArgs.Select(a => a.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
            {
                // Enum.Parse throws ArgumentException for a name that is not a ConfigSetting.
                ConfigSetting setting = (ConfigSetting)Enum.Parse(typeof(ConfigSetting), pair[0]);
                object current = prConfig[setting];
                // An enum value is parsed by name, e.g. SaveImages=SaveLast gives
                // SaveImages.SaveLast. Any other value goes through Convert.ChangeType, e.g.
                // LoggingEnabled=true gives bool true and LastSaveImagesIndex=3 gives int 3.
                prConfig[setting] = current is Enum ? Enum.Parse(current.GetType(), pair[1]) : Convert.ChangeType(pair[1], current.GetType());
            }
            Text = "ReaderExpoCore example";
            Size = new System.Drawing.Size(900, 650);
            // Lets the form see key presses before the focused control does, which the core's
            // KeyDownEventHandler attached in OnInit relies on.
            KeyPreview = true;
            // Docking is laid out from the last added control back, so the menu and status line
            // take their edges first and the Fill panel gets what is left. For that to work, the
            // panel has to be added first.
            Controls.Add(prPanel);
            Controls.Add(prStatus);
            Controls.Add(ReaderMenu());
            // The core is created when the form loads. The config getter indexes prConfig; the
            // setter stores the value and always reports true.
            Load += (s, e) => CoreManager.CreateInstance(this, prPanel, OnInterface, OnInit,
                aSetting => prConfig[aSetting], (aSetting, aValue) => { prConfig[aSetting] = aValue; return true; }, OnSchemeInit);
            // The schemes, with the panels where the user left them, are saved to UserSchemes.xml on closing.
            FormClosing += (s, e) =>
            {
                // SchemeManager may still be null if initialisation did not get that far.
                // Deinitialise runs either way.
                if (CoreManager.Instance.SchemeManager != null)
                {
                    CoreManager.Instance.SchemeManager.SaveSchemes();
                }
                CoreManager.Instance.Deinitialise();
            };
        }

        /// <summary>
        /// Goes through CoreManager.Instance on every access, so it is usable only after
        /// CreateInstance.
        /// </summary>
        private static ReaderManager Reader { get { return CoreManager.Instance.ReaderManager; } }

        private MenuStrip ReaderMenu()
        {
            ToolStripMenuItem menu = new ToolStripMenuItem("Reader");
            menu.DropDownItems.Add("Enable", null, (s, e) => Reader.ChangeReaderState(ReaderState.Enabled));
            menu.DropDownItems.Add("Asleep", null, (s, e) => Reader.ChangeReaderState(ReaderState.Asleep));
            menu.DropDownItems.Add("Force read", null, (s, e) => Reader.ForceRead());
            menu.DropDownItems.Add("Reset", null, (s, e) => Reader.ResetReader());
            menu.DropDownItems.Add("Save settings", null, (s, e) => Reader.SaveReaderSettings());
            menu.DropDownItems.Add("Plugins", null, (s, e) => MessageBox.Show(string.Join(", ", Reader.GetPluginList()), "Plugins"));
            // Unlike closing the form, this deinitialises without saving the schemes.
            menu.DropDownItems.Add("Disconnect", null, (s, e) => CoreManager.Instance.Deinitialise());
            MenuStrip strip = new MenuStrip { Dock = DockStyle.Top };
            strip.Items.Add(menu);
            return strip;
        }

        /// <summary>Status, progress and events go to the status line; MRZ corrections are answered.</summary>
        private object OnInterface(InterfaceEventArgs aArgs)
        {
            // An MRZ correction is answered with a new MRZ. Every other task updates the status
            // line and returns null.
            if (aArgs.Task == TaskType.MRZCorrection)
            {
                MRZ mrz = (MRZ)aArgs.Data;
                // Each line is corrected separately; the line count is carried over unchanged.
                return new MRZ(Correct(mrz.Line1), Correct(mrz.Line2), Correct(mrz.Line3), mrz.Lines);
            }
            if (aArgs.Task == TaskType.ReaderStatus)
            {
                prReaderStatus = aArgs.Data.ToString();
            }
            else if (aArgs.Task == TaskType.ReadProgress)
            {
                prProgress = aArgs.Data + "%";
            }
            else
            {
                // Any task other than status or progress is shown as the event.
                prEvent = aArgs.Data.ToString();
            }
            string text = string.Format("Reader: {0}   Progress: {1}   Event: {2}", prReaderStatus, prProgress, prEvent);
            // The callback may arrive off the UI thread. In that case the label update is
            // marshalled with BeginInvoke, which does not wait, and the text built above is
            // captured for it.
            if (prStatus.InvokeRequired)
            {
                prStatus.BeginInvoke(new Action(() => prStatus.Text = text));
            }
            else
            {
                prStatus.Text = text;
            }
            return null;
        }

        /// <summary>The demo MRZ corrections: an OCR gap in a line is a filler.</summary>
        private static string Correct(string aLine)
        {
            // Trims the line, then turns each inner space into '<', e.g. " AB 12 3 " gives
            // "AB<12<3". A null line stays null.
            return aLine == null ? null : aLine.Trim().Replace(' ', '<');
        }

        private void OnInit()
        {
            CoreManager core = CoreManager.Instance;
            // The key handler can only be attached here, once the core instance exists.
            KeyDown += core.KeyDownEventHandler;
            core.FeatureManager.BuildFeatures(typeof(ExampleFeatures));
            Reader.SetLoggingEnabled((bool)prConfig[ConfigSetting.LoggingEnabled]);
            Reader.EnableSaveImages((SaveImages)prConfig[ConfigSetting.SaveImages]);
            Reader.SetSaveImageLocation((string)prConfig[ConfigSetting.SaveImagesLocation]);
            // The default schemes are copied from the application folder over any copy in the
            // config area on every start, before the schemes are loaded.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DefaultSchemes.xml"), Path.Combine(Utilities.GetConfigAreaLocation(), "DefaultSchemes.xml"), true);
            core.SchemeManager.LoadSchemes(false);
            string scheme = (string)prConfig[ConfigSetting.LastUserScheme];
            // Shows the last scheme if it still exists, otherwise the first one, so at least one
            // scheme must be loaded.
            core.SchemeManager.ShowScheme(core.SchemeManager.HasScheme(scheme) ? scheme : core.SchemeManager.SchemeNames[0]);
            // The reader is enabled last, after a scheme and its panels are shown.
            Reader.ChangeReaderState(ReaderState.Enabled);
        }

        /// <summary>Adds the example's panels to the panel managers of the scheme being shown.</summary>
        private void OnSchemeInit(string aSchemeName)
        {
            // Stored so that OnInit, which reads LastUserScheme from prConfig, finds the scheme
            // shown most recently.
            prConfig[ConfigSetting.LastUserScheme] = aSchemeName;
            foreach (FloatingPanelManager manager in CoreManager.Instance.PanelManager.Values)
            {
                // Only managers that have no panels get the example's panels, so showing a scheme
                // again adds no duplicates.
                if (manager.GetAllPanelIDs().Count == 0)
                {
                    foreach (FloatingPanel panel in FloatingPanelManager.BuildPanels(typeof(ExamplePanels)))
                    {
                        manager.AddPanel(panel);
                    }
                }
            }
        }
    }
}
