// Stand-in for the reader device and its SDK. These machines have no reader, so this assembly
// plays it from plain files that a user can make:
//   reader folder   $TORRADOR_READER_DIR, or ./reader when unset
//   reader.cfg      key=value settings (see README): CfgDir, LogDir, DataDir, SplitImage,
//                   TrueColour, RFAntenna, UHFModule, Reader, Plugins, ExternalCertificates
//   window/         the document on the reader's window (empty or missing: no document)
//   uhf/<tag>/      the UHF tags in the reader's field
// Callbacks run on the stand-in's own worker threads, as the real SDK's do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TORRADOR.Readers.FullPage;

namespace TORRADOR.Readers
{
    /// <summary>The stand-in's device: its settings file, its window and its log.</summary>
    public static class StandIn
    {
        public const string SettingsFileName = "reader.cfg";
        private static readonly object prLogLock = new object();
        private static string prLogFile;

        public static string ReaderDir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("TORRADOR_READER_DIR");
                return Path.GetFullPath(string.IsNullOrEmpty(dir) ? "reader" : dir);
            }
        }

        public static string WindowDir { get { return Path.Combine(ReaderDir, "window"); } }

        public static string UHFDir { get { return Path.Combine(ReaderDir, "uhf"); } }

        /// <summary>
        /// The device's worker thread. Camera and Imaging queue their commands on it, so pictures
        /// are processed in the order they were taken.
        /// </summary>
        internal static readonly CommandQueue DeviceQueue = new CommandQueue();

        /// <summary>Reads reader.cfg into a ReaderSettings; its folders are made when missing.</summary>
        public static ErrorCode LoadSettings(out ReaderSettings aSettings)
        {
            aSettings = new ReaderSettings();
            string file = Path.Combine(ReaderDir, SettingsFileName);
            if (!File.Exists(file))
            {
                return ErrorCode.FileNotFound;
            }
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(file))
            {
                int equals = line.IndexOf('=');
                if (equals > 0 && !line.TrimStart().StartsWith("#"))
                {
                    values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            aSettings.puReaderDir = ReaderDir;
            aSettings.puCfgDir = Folder(values, "CfgDir", "cfg");
            aSettings.puLogDir = Folder(values, "LogDir", "log");
            aSettings.puDataDir = Folder(values, "DataDir", "data");
            aSettings.puCameraSettings.puSplitImage = Flag(values, "SplitImage", false);
            aSettings.puCameraSettings.puUseTrueColour = Flag(values, "TrueColour", false);
            aSettings.puCameraSettings.vis.gamma = 1.0f;
            aSettings.puCameraSettings.ir.gamma = 1.0f;
            aSettings.puRFIDSettings.puHasAntenna = Flag(values, "RFAntenna", false);
            aSettings.puUHFSettings.puHasUHFModule = Flag(values, "UHFModule", false);
            aSettings.puUHFSettings.puTagsDir = UHFDir;
            aSettings.puHasReader = Flag(values, "Reader", true);
            aSettings.puExternalCertificates = Flag(values, "ExternalCertificates", false);
            string plugins;
            aSettings.puPlugins = values.TryGetValue("Plugins", out plugins) ? plugins : "";
            return ErrorCode.SUCCESS;
        }

        private static string Folder(Dictionary<string, string> aValues, string aKey, string aDefault)
        {
            string value;
            string dir = Path.Combine(ReaderDir, aValues.TryGetValue(aKey, out value) && value.Length > 0 ? value : aDefault);
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static bool Flag(Dictionary<string, string> aValues, string aKey, bool aDefault)
        {
            string value;
            if (!aValues.TryGetValue(aKey, out value))
            {
                return aDefault;
            }
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The document on the window, or null when the window is empty.</summary>
        public static Document DocumentOnWindow()
        {
            if (!Directory.Exists(WindowDir) || !Directory.EnumerateFileSystemEntries(WindowDir).Any())
            {
                return null;
            }
            return new Document(WindowDir);
        }

        /// <summary>Takes the document off the window (its files go to ejected/).</summary>
        public static void Eject()
        {
            if (DocumentOnWindow() == null)
            {
                return;
            }
            string ejected = Path.Combine(ReaderDir, "ejected");
            if (Directory.Exists(ejected))
            {
                Directory.Delete(ejected, true);
            }
            Directory.Move(WindowDir, ejected);
            Directory.CreateDirectory(WindowDir);
        }

        /// <summary>Starts (a file name) or stops (null) the SDK log.</summary>
        public static void SetLogFile(string aFile)
        {
            lock (prLogLock)
            {
                prLogFile = aFile;
            }
            Log("Logging " + (aFile == null ? "stopped" : "started"));
        }

        public static void Log(string aMessage)
        {
            lock (prLogLock)
            {
                if (prLogFile != null)
                {
                    File.AppendAllText(prLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + aMessage + Environment.NewLine);
                }
            }
        }
    }

    /// <summary>
    /// A document: a folder holding vis.bmp, ir.bmp, uv.bmp and codeline.txt for its front, the
    /// same with a 2 (vis2.bmp, ir2.bmp, uv2.bmp, codeline2.txt) for its rear, and chip/ for its chip.
    /// </summary>
    public class Document
    {
        public Document(string aFolder)
        {
            Folder = aFolder;
        }

        public string Folder { get; private set; }

        public string ChipFolder { get { return Path.Combine(Folder, "chip"); } }

        /// <summary>An image of one side ("vis", "ir" or "uv"; side 1 or 2), or null.</summary>
        public byte[] Image(string aLight, int aSide)
        {
            string file = Path.Combine(Folder, aLight + (aSide == 2 ? "2" : "") + ".bmp");
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        /// <summary>The codeline on one side, lines joined by '\r', or "" when it has none.</summary>
        public string Codeline(int aSide)
        {
            string file = Path.Combine(Folder, "codeline" + (aSide == 2 ? "2" : "") + ".txt");
            if (!File.Exists(file))
            {
                return "";
            }
            return string.Join("\r", File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0));
        }
    }

    /// <summary>A module's command queue, run in order on its own worker thread.</summary>
    public class CommandQueue
    {
        private readonly Queue<Action> prCommands = new Queue<Action>();
        private readonly object prLock = new object();
        private Thread prWorker;

        public void Post(Action aCommand)
        {
            lock (prLock)
            {
                prCommands.Enqueue(aCommand);
                if (prWorker == null)
                {
                    prWorker = new Thread(Run) { IsBackground = true, Name = "Reader stand-in worker" };
                    prWorker.Start();
                }
                Monitor.Pulse(prLock);
            }
        }

        /// <summary>Runs aCommand at once (a blocking call) or queues it.</summary>
        public void Run(bool aBlocking, Action aCommand)
        {
            if (aBlocking)
            {
                aCommand();
            }
            else
            {
                Post(aCommand);
            }
        }

        /// <summary>Drops the commands not yet started.</summary>
        public void Cancel()
        {
            lock (prLock)
            {
                prCommands.Clear();
            }
        }

        private void Run()
        {
            while (true)
            {
                Action command;
                lock (prLock)
                {
                    while (prCommands.Count == 0)
                    {
                        Monitor.Wait(prLock);
                    }
                    command = prCommands.Dequeue();
                }
                try
                {
                    command();
                }
                catch (Exception ex)
                {
                    StandIn.Log("Command failed: " + ex);
                }
            }
        }
    }
}
