// Stand-in for the reader SDK's high-level full-page reader, driven by ReaderExpoCore. It plays
// the reader from the stand-in's folder (see StandIn.cs): the settings of reader.cfg, the document
// on window/. Its callbacks run on its own worker thread, as the real SDK's do.
//
// What a read sends is chosen by ReaderSettings.puDataToSend:
//   send      0x0001 DTVis, 0x0002 DTIR, 0x0004 DTUV (the front images, Bitmap)
//             0x0008 DTPhoto (the portrait: left third, upper three quarters of vis.bmp, Bitmap)
//             0x0010 DT2DStreamPhoto (chip/DG2, bytes: JPEG or JPEG 2000)
//             0x0020 DT2DStreamDataComplete1 (chip/DG1, bytes: the MRZ text)
//             0x0040 DT2DStreamDataComplete2 (chip/DG2, bytes)
//             0x4000 DTCodeLineUnformatted (codeline.txt, text, lines joined by '\r')
//   sendRear  0x0001 DTRearVis, 0x0002 DTRearIR, 0x0004 DTRearUV (vis2.bmp, ir2.bmp, uv2.bmp)
//   progress  non-zero: DTProgress (int, percent) before and after each item
//   special, imageFormat are kept with the settings; images always come as Bitmap.
// A type whose file the document lacks is not sent.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using TORRADOR.Readers.Modules;

namespace TORRADOR.Readers.FullPage
{
    public static class Reader
    {
        public const string SavedSettingsFileName = "ReaderSettings.cfg";
        private static readonly object prLock = new object();
        private static readonly CommandQueue prQueue = new CommandQueue();
        private static ReaderState prState = ReaderState.eRsNotInitialised;
        private static ReaderState prRequestedState = ReaderState.eRsEnabled;
        private static bool prInitialised;
        private static ReaderSettings prSettings;
        private static DataDelegate prData;
        private static EventDelegate prEvent;
        private static ErrorDelegate prError;
        private static CertificateDelegate prCertificate;
        private static Timer prWindowTimer;
        private static string prLastDocument;
        private static List<string> prEnabledPlugins = new List<string>();

        /// <summary>
        /// Loads the settings and reports, on the worker thread: not initialised, then the state
        /// asked for with SetState (enabled when none was), then eReaderStarted.
        /// </summary>
        public static ErrorCode Initialise(DataDelegate aDataCallback, EventDelegate aEventCallback, ErrorDelegate aErrorCallback, CertificateDelegate aCertificateCallback, bool aReserved1, bool aReserved2)
        {
            lock (prLock)
            {
                if (prInitialised)
                {
                    return ErrorCode.E_ALREADY_INITIALISED;
                }
                ErrorCode result = StandIn.LoadSettings(out prSettings);
                if (result != ErrorCode.SUCCESS)
                {
                    return result;
                }
                LoadSavedSettings();
                prData = aDataCallback;
                prEvent = aEventCallback;
                prError = aErrorCallback;
                prCertificate = aCertificateCallback;
                prInitialised = true;
                prLastDocument = null;
                prEnabledPlugins.Clear();
                prQueue.Cancel();
            }
            StandIn.Log("Reader initialising from " + prSettings.puReaderDir);
            prQueue.Post(() =>
            {
                if (!prSettings.puHasReader)
                {
                    prError(ErrorCode.eRErrorNoDevice, "No reader found");
                    return;
                }
                ChangeState(ReaderState.eRsNotInitialised);
                ChangeState(prRequestedState);
                Raise(EventCode.eReaderStarted);
                prWindowTimer = new Timer(s => prQueue.Post(() => ReadWindow(false)), null, 250, 250);
            });
            return ErrorCode.SUCCESS;
        }

        /// <summary>Ends the session; its shut-down state is reported last, on the worker thread.</summary>
        public static ErrorCode Shutdown()
        {
            lock (prLock)
            {
                if (!prInitialised)
                {
                    return ErrorCode.E_NOT_INITIALISED;
                }
                prInitialised = false;
                prQueue.Cancel();
                if (prWindowTimer != null)
                {
                    prWindowTimer.Dispose();
                    prWindowTimer = null;
                }
            }
            StandIn.Log("Reader shut down");
            EventDelegate eventCallback = prEvent;
            prQueue.Post(() =>
            {
                prState = ReaderState.eRsShutdown;
                eventCallback(EventCode.eReaderStateChange);
            });
            return ErrorCode.SUCCESS;
        }

        /// <summary>
        /// Before Initialise, the state to start in. After it, the state is changed on the worker
        /// thread; enabling reads the document on the window at once.
        /// </summary>
        public static ErrorCode SetState(ReaderState aState, bool aReserved)
        {
            lock (prLock)
            {
                if (!prInitialised)
                {
                    prRequestedState = aState;
                    return ErrorCode.SUCCESS;
                }
            }
            prQueue.Post(() =>
            {
                ChangeState(aState);
                if (aState == ReaderState.eRsEnabled)
                {
                    ReadWindow(true);
                }
            });
            return ErrorCode.SUCCESS;
        }

        public static ReaderState GetState()
        {
            return prState;
        }

        /// <summary>The committed settings; before Initialise, those of reader.cfg.</summary>
        public static ErrorCode GetSettings(out ReaderSettings aSettings)
        {
            lock (prLock)
            {
                if (prInitialised)
                {
                    aSettings = prSettings;
                    return ErrorCode.SUCCESS;
                }
            }
            return StandIn.LoadSettings(out aSettings);
        }

        public static ErrorCode UpdateSettings(ReaderSettings aSettings)
        {
            lock (prLock)
            {
                if (!prInitialised)
                {
                    return ErrorCode.E_NOT_INITIALISED;
                }
                prSettings = aSettings;
            }
            StandIn.Log(string.Format("Settings updated: send=0x{0:X} sendRear=0x{1:X} progress={2}", aSettings.puDataToSend.send, aSettings.puDataToSend.sendRear, aSettings.puDataToSend.progress));
            return ErrorCode.SUCCESS;
        }

        /// <summary>Writes the data-to-send settings to ReaderSettings.cfg in the cfg folder; Initialise reads them back.</summary>
        public static ErrorCode SaveSettings()
        {
            ReaderSettings settings;
            ErrorCode result = GetSettings(out settings);
            if (result != ErrorCode.SUCCESS)
            {
                return result;
            }
            DataToSend data = settings.puDataToSend;
            File.WriteAllLines(Path.Combine(settings.puCfgDir, SavedSettingsFileName), new[]
            {
                "Send=" + data.send, "Special=" + data.special, "Progress=" + data.progress,
                "SendRear=" + data.sendRear, "ImageFormat=" + data.imageFormat
            });
            StandIn.Log("Settings saved");
            return ErrorCode.SUCCESS;
        }

        public static ErrorCode Reset()
        {
            if (!prInitialised)
            {
                return ErrorCode.E_NOT_INITIALISED;
            }
            StandIn.Log("Device reset");
            prQueue.Post(() => Raise(EventCode.eDeviceReset));
            return ErrorCode.SUCCESS;
        }

        /// <summary>The plugin at aIndex of the settings' Plugins, "" past the end.</summary>
        public static ErrorCode GetPluginName(ref string aPluginName, int aIndex)
        {
            string[] plugins = Plugins();
            aPluginName = aIndex >= 0 && aIndex < plugins.Length ? plugins[aIndex] : "";
            return aPluginName.Length > 0 ? ErrorCode.SUCCESS : ErrorCode.E_INVALID_PARAMETER;
        }

        public static ErrorCode EnablePlugin(string aPluginName, bool aEnabled)
        {
            if (!Plugins().Contains(aPluginName))
            {
                return ErrorCode.E_INVALID_PARAMETER;
            }
            lock (prLock)
            {
                prEnabledPlugins.Remove(aPluginName);
                if (aEnabled)
                {
                    prEnabledPlugins.Add(aPluginName);
                }
            }
            StandIn.Log("Plugin " + aPluginName + (aEnabled ? " enabled" : " disabled"));
            return ErrorCode.SUCCESS;
        }

        /// <summary>Starts (aEnabled) or stops writing the SDK log to aFileName.</summary>
        public static ErrorCode EnableLogging(bool aEnabled, int aLogLevel, int aLogMask, string aFileName)
        {
            StandIn.SetLogFile(aEnabled ? aFileName : null);
            return ErrorCode.SUCCESS;
        }

        /// <summary>Takes the document off the window.</summary>
        public static ErrorCode EjectDocument()
        {
            StandIn.Eject();
            return ErrorCode.SUCCESS;
        }

        private static string[] Plugins()
        {
            ReaderSettings settings;
            GetSettings(out settings);
            return (settings.puPlugins ?? "").Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
        }

        private static void LoadSavedSettings()
        {
            string file = Path.Combine(prSettings.puCfgDir, SavedSettingsFileName);
            if (!File.Exists(file))
            {
                return;
            }
            Dictionary<string, string> values = File.ReadAllLines(file).Where(l => l.Contains('='))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
            prSettings.puDataToSend.send = int.Parse(values["Send"]);
            prSettings.puDataToSend.special = int.Parse(values["Special"]);
            prSettings.puDataToSend.progress = int.Parse(values["Progress"]);
            prSettings.puDataToSend.sendRear = int.Parse(values["SendRear"]);
            prSettings.puDataToSend.imageFormat = (ImageFormats)Enum.Parse(typeof(ImageFormats), values["ImageFormat"]);
        }

        private static void ChangeState(ReaderState aState)
        {
            prState = aState;
            StandIn.Log("State " + aState);
            Raise(EventCode.eReaderStateChange);
        }

        private static void Raise(EventCode aEvent)
        {
            if (prInitialised)
            {
                prEvent(aEvent);
            }
        }

        /// <summary>
        /// Reads the document on the window while enabled: always when aForce, otherwise only a
        /// document not yet read (its files' names, sizes and times differ from the last one read).
        /// </summary>
        private static void ReadWindow(bool aForce)
        {
            if (!prInitialised || prState != ReaderState.eRsEnabled)
            {
                return;
            }
            string window = Path.Combine(prSettings.puReaderDir, "window");
            string identity = !Directory.Exists(window) ? "" : string.Join("|", Directory.GetFiles(window, "*", SearchOption.AllDirectories)
                .OrderBy(f => f).Select(f => f + ":" + new FileInfo(f).Length + ":" + File.GetLastWriteTimeUtc(f).Ticks));
            if (identity.Length == 0 || (!aForce && identity == prLastDocument))
            {
                prLastDocument = identity;
                return;
            }
            prLastDocument = identity;
            Read(new Document(window));
        }

        private static void Read(Document aDocument)
        {
            DataToSend data = prSettings.puDataToSend;
            List<KeyValuePair<DataType, Func<object>>> items = new List<KeyValuePair<DataType, Func<object>>>();
            Action<bool, DataType, Func<object>> add = (wanted, type, value) =>
            {
                if (wanted)
                {
                    items.Add(new KeyValuePair<DataType, Func<object>>(type, value));
                }
            };
            string chipDG1 = Path.Combine(aDocument.ChipFolder, "DG1");
            string chipDG2 = Path.Combine(aDocument.ChipFolder, "DG2");
            add((data.send & 0x4000) != 0, DataType.DTCodeLineUnformatted, () => NullIfEmpty(aDocument.Codeline(1)));
            add((data.send & 0x0001) != 0, DataType.DTVis, () => ToBitmap(aDocument.Image("vis", 1)));
            add((data.send & 0x0002) != 0, DataType.DTIR, () => ToBitmap(aDocument.Image("ir", 1)));
            add((data.send & 0x0004) != 0, DataType.DTUV, () => ToBitmap(aDocument.Image("uv", 1)));
            add((data.sendRear & 0x0001) != 0, DataType.DTRearVis, () => ToBitmap(aDocument.Image("vis", 2)));
            add((data.sendRear & 0x0002) != 0, DataType.DTRearIR, () => ToBitmap(aDocument.Image("ir", 2)));
            add((data.sendRear & 0x0004) != 0, DataType.DTRearUV, () => ToBitmap(aDocument.Image("uv", 2)));
            add((data.send & 0x0008) != 0, DataType.DTPhoto, () => Portrait(ToBitmap(aDocument.Image("vis", 1))));
            add((data.send & 0x0020) != 0, DataType.DT2DStreamDataComplete1, () => FileBytes(chipDG1));
            add((data.send & 0x0040) != 0, DataType.DT2DStreamDataComplete2, () => FileBytes(chipDG2));
            add((data.send & 0x0010) != 0, DataType.DT2DStreamPhoto, () => FileBytes(chipDG2));

            StandIn.Log("Document found: " + aDocument.Folder);
            Raise(EventCode.eOnDocFound);
            ChangeState(ReaderState.eRsReading);
            Raise(EventCode.eOnStartOfDocumentData);
            Progress(data, 0);
            bool certificateAsked = false;
            for (int i = 0; i < items.Count && prInitialised; i++)
            {
                object value = items[i].Value();
                if (value != null)
                {
                    if (value is byte[] && prSettings.puExternalCertificates && !certificateAsked)
                    {
                        certificateAsked = true;
                        AskDocumentSigner();
                    }
                    StandIn.Log("Sending " + items[i].Key);
                    prData(items[i].Key, value);
                }
                Progress(data, (i + 1) * 100 / items.Count);
            }
            Raise(EventCode.eOnEndOfDocumentData);
            if (prInitialised && prState == ReaderState.eRsReading)
            {
                ChangeState(ReaderState.eRsEnabled);
            }
        }

        /// <summary>Asks the certificate callback for the document-signer certificate of the chip.</summary>
        private static void AskDocumentSigner()
        {
            byte[] certificate;
            bool given = prCertificate(null, CertType.DocumentSigner, out certificate);
            StandIn.Log(given && certificate != null
                ? "Document signer certificate given: " + certificate.Length + " bytes"
                : "No document signer certificate given");
        }

        private static void Progress(DataToSend aData, int aPercent)
        {
            if (aData.progress != 0 && prInitialised)
            {
                prData(DataType.DTProgress, aPercent);
            }
        }

        private static object NullIfEmpty(string aText)
        {
            return aText.Length > 0 ? aText : null;
        }

        private static byte[] FileBytes(string aFile)
        {
            return File.Exists(aFile) ? File.ReadAllBytes(aFile) : null;
        }

        private static Bitmap ToBitmap(byte[] aBytes)
        {
            return aBytes == null ? null : new Bitmap(new MemoryStream(aBytes));
        }

        private static Bitmap Portrait(Bitmap aVis)
        {
            if (aVis == null)
            {
                return null;
            }
            return aVis.Clone(new Rectangle(0, 0, Math.Max(1, aVis.Width / 3), Math.Max(1, aVis.Height * 3 / 4)), aVis.PixelFormat);
        }
    }
}
