using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace ReaderExpoCore.Source.Utils
{
    /// <summary>
    /// Singleton class for simple logging within the application.
    /// </summary>
    public sealed class LogManager
    {
        /// <summary>
        /// Controls whether messages are written to the log file.
        /// </summary>
        private bool prEnabled;
        private static LogManager prInstance;
        private string prPath;
        private MessageLevel prLogLevel;

        private LogManager()
        {
            // Computing the path can create folders, and on Mono it queries the reader SDK
            // settings, the first time Instance is read.
            prPath = System.IO.Path.Combine(Utilities.GetLogAreaLocation(),"ReaderExpo-App.log");
            prLogLevel = MessageLevel.Information;
        }

        public static LogManager Instance
        {
            get
            {
                if (prInstance == null)
                {
                    prInstance = new LogManager();
                }
                return prInstance;
            }
        }

        public string Path
        {
            get { return prPath; }
            set { prPath = value; }
        }

        public MessageLevel LogLevel
        {
            get { return prLogLevel; }
            set { prLogLevel = value; }
        }

        /// <summary>
        /// Logs a message from the singleton instance.
        /// </summary>
        /// <param name="aLevel">Importance of the message being logged.</param>
        /// <param name="aMessage"></param>
        public void LogMessage(MessageLevel aLevel, string aMessage)
        {
            // Logging is off until SetEnabled(true) is called; Information and above are written
            // once it is.
            if (prEnabled)
            {
                // Relies on the MessageLevel values rising with severity.
                if (aLevel >= LogLevel)
                {
                    var sw = default(StreamWriter);

                    try
                    {
                        if (File.Exists(Path))
                        {
                            sw = File.AppendText(Path);
                        }
                        else
                        {
                            sw = File.CreateText(Path);
                        }
                    }
                    catch (DirectoryNotFoundException)
                    {
                        //Will check for the existence of the STREAMWRITER before continuing.
                    }

                    if (sw != null)
                    {
                        // Uses the level's Description attribute as its label when it has one,
                        // else the enum name.
                        DescriptionAttribute[] attributes = (DescriptionAttribute[]) aLevel.GetType().GetField(aLevel.ToString()).GetCustomAttributes(typeof (DescriptionAttribute), false);

                        var levelText = attributes.Length != 0 ? attributes[0].Description : aLevel.ToString();

                        if (aLevel == MessageLevel.SeriousError)
                        {
                            aMessage = AppendStackTrace(aMessage);
                        }

                        var logAppendMessage = String.Format("{1} {2} - {0}: {3}", levelText, DateTime.Now.ToShortDateString(),
                                                             DateTime.Now.ToShortTimeString(), aMessage);
                        sw.WriteLine(logAppendMessage);
                        sw.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the log file.
        /// </summary>
        public void ClearLogFile()
        {
            // FileMode.Create truncates an existing file or creates it; the folder must already
            // exist.
            var fs = new FileStream(Path, FileMode.Create);
            var sw = new StreamWriter(fs);
            sw.Write("");
            sw.Close();
            fs.Close();
        }

        public void SetEnabled(bool aEnabled)
        {
            prEnabled = aEnabled;
        }

        /// <summary>
        /// Returns a message with a stack trace appended will also return any inner exceptions.
        /// </summary>
        /// <param name="aMessage"> The message you wish to append the stack trace to.</param>
        /// <returns></returns>
        private string AppendStackTrace(string aMessage)
        {
            aMessage = string.Format("{0}\n{1}\n", aMessage, "Stack trace:");
            var trace = new StackTrace(true);
            // Frame 4 is the first one printed, so the frames of the logging and error-reporting
            // calls that lead here are skipped; at most 16 frames are listed, numbered from 1.
            for (var i = 4; i < 20; i++)
            {
                var frame = trace.GetFrame(i);
                if (frame == null)
                    break;
                var traceline = string.Format("{0}. {1}.{2}\n\t\tIn {3}:{4}\n", i - 3, frame.GetMethod().ReflectedType.FullName, frame.GetMethod(), frame.GetFileName(), frame.GetFileLineNumber());
                aMessage = string.Format("{0}\t{1}", aMessage,traceline);
            }
            return aMessage;
        }
    }
}
