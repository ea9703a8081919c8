using System;
using System.Windows.Forms;
using TORRADOR.Readers;

namespace ReaderExpoCore.Source.Utils
{
    /// <summary>
    /// Represents the arguments encapsulated within an error event.
    /// </summary>
    public class ErrorEventArgs
    {
        /// <summary>
        /// The complexity of the error.<see cref="MessageLevel"/>
        /// </summary>
        public MessageLevel MessageLevel { get; set; }

        /// <summary>
        /// A simple message explaining the error.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Any extra data provided by the error, for example it can be a reader error code.
        /// </summary>
        public object ExtraData { get; set; }
    }

    /// <summary>
    /// Singleton class for catching errors within the application.
    /// </summary>
    public sealed class ErrorManager
    {
        private ErrorEventHandler prErrorEventHandler;
        private static ErrorManager prInstance;
        private bool prHasCriticalError = false;

        private ErrorManager()
        {
        }

        /// <summary>
        /// Access point for the error manager singleton.
        /// </summary>
        public static ErrorManager Instance
        {
            get
            {
                // No lock, so this singleton is meant to be created and used from one thread.
                if (prInstance == null)
                {
                    prInstance = new ErrorManager();
                }
                return prInstance;
            }
        }

        /// <summary>
        /// The error event which subscribers to will receive, see: <see cref="FireReaderError"/> and <see cref="FireError"/>.
        /// </summary>
        public ErrorEventHandler ErrorEvent
        {
            get { return prErrorEventHandler; }
            set { prErrorEventHandler = value; }
        }

        /// <summary>
        /// Fires an error based on an error code provided by the reader SDK. It best categorises them and attempts to write sensible messages.
        /// </summary>
        /// <param name="aErrorCode">The reader sdk error code.</param>
        /// <param name="aMessage">On screen messages to be informed of the error.</param>
        public void FireReaderError(ErrorCode aErrorCode, string aMessage)
        {
            // SeriousError levels end the process through FireError, so moving a code into that
            // group makes it fatal.
            switch (aErrorCode)
            {
                case ErrorCode.NotAvailable:
                    FireError(MessageLevel.SeriousError, aMessage, aErrorCode);
                    break;
                case ErrorCode.Comm:
                    FireError(MessageLevel.SeriousError, aMessage, aErrorCode);
                    break;
                case ErrorCode.Read:
                    FireError(MessageLevel.SeriousError, aMessage, aErrorCode);
                    break;
                case ErrorCode.Timeout:
                    FireError(MessageLevel.MinorError, aMessage, aErrorCode);
                    break;
                case ErrorCode.FileNotFound:
                    FireError(MessageLevel.SeriousError, aMessage, aErrorCode);
                    break;
                case ErrorCode.Exception:
                    FireError(MessageLevel.SeriousError, aMessage, aErrorCode);
                    break;
                case ErrorCode.NoDeviceFound:
                    FireError(MessageLevel.Warning, aMessage, aErrorCode);
                    break;
                case ErrorCode.DeviceAlreadyExists:
                    FireError(MessageLevel.Warning, aMessage, aErrorCode);
                    break;
                default:
                    FireError(MessageLevel.MinorError, aMessage, aErrorCode);
                    break;
            }
        }

        /// <summary>
        /// Fires an information message through the error manager.
        /// </summary>
        /// <param name="aMessage">The message to be displayed.</param>
        public void FireInformation(string aMessage)
        {
            FireError(MessageLevel.Information, aMessage, null);
        }

        /// <summary>
        /// More generic error call that's easier for a developer to trigger.
        /// </summary>
        /// <param name="aMessageLevel">The complexity of the message. See <see cref="MessageLevel"/></param>
        /// <param name="aErrorMessage">User friendly message.</param>
        /// <param name="aExtraData">This could be anything, but for example an exception could be passed through.</param>
        public void FireError(MessageLevel aMessageLevel, string aErrorMessage, object aExtraData)
        {
            // Logged first, so even a fatal error reaches the log before the process exits below.
            LogError(aMessageLevel, aErrorMessage, aExtraData);

            if (aMessageLevel == MessageLevel.SeriousError)
            {
                // Never returns unless a critical error is already being shown; in that case the
                // message goes on to subscribers as usual.
                ShowCriticalErrorAndQuit(aErrorMessage, aExtraData);
            }

            //Strip extra lines from error message, for displaying purposes.
            var errorMessageCompliant = "";

            // A null message throws here, after the message has already been logged.
            foreach (char c in aErrorMessage)
            {
                switch (c)
                {
                    case '\n':
                        break;
                    case '\r':
                        break;
                    default:
                        errorMessageCompliant += c;
                        break;
                }
            }

            if (ErrorEvent != null)
            {
                // Subscribers get the message without line breaks; the log keeps the full text.
                ErrorEvent(new ErrorEventArgs()
                               {MessageLevel = aMessageLevel, ErrorMessage = errorMessageCompliant, ExtraData = aExtraData});
            }
        }

        private void LogError(MessageLevel aMessageLevel, string aErrorMessage, object aExtraData)
        {
            var errorMessage = aErrorMessage;
            if (aExtraData != null)
            {
                if (aExtraData is Exception)
                {
                    // Each nested exception message goes on its own indented line, ending with an
                    // empty line for the innermost one.
                    errorMessage = string.Format("{0}\n\t{1}", errorMessage,
                                                 ExtractInnerException(aExtraData as Exception));
                }
                else if (aExtraData is string)
                {
                    errorMessage = string.Format("{0}\n\t{1}", errorMessage,
                                                 aExtraData as string);
                }
            }
            LogManager.Instance.LogMessage(aMessageLevel, errorMessage);
        }

        private string ExtractInnerException(Exception aException)
        {
            if (aException == null)
            {
                return "";
            }

            var innerEx = ExtractInnerException(aException.InnerException);
            return string.Format("{0}\n\t{1}", aException.Message, innerEx);

        }

        private void ShowCriticalErrorAndQuit(string aErrorMessage, object aExtraData)
        {
            // The flag stops a second error raised while the message box is open from showing
            // another box.
            if (prHasCriticalError)
                return;

            prHasCriticalError = true;

            //Create the message to be extended depending on the additional details provided.
            var message = aErrorMessage;

            if (aExtraData is Exception)
            {
                message = string.Format("{0}{1}The following error was encountered: {2}", message, Environment.NewLine, (aExtraData as Exception).Message);
            }

            //Show critical error.
            MessageBox.Show(String.Format("{0}\n\nThe application will now close.", message), String.Format("{0} - {1}", "Reader Expo", "Critical Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);

            //Quit application.
            Environment.Exit(1);
        }
    }
}
