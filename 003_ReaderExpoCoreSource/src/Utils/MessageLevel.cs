/*
 * Message severities ranked from 1 to 4, each with a display description, and the error event
 * handler signature.
 */
using System.ComponentModel;


namespace ReaderExpoCore.Source.Utils {
    public enum MessageLevel {
        [Description("Information")]
        Information = 1,

        [Description("Warning")]
        Warning = 2,

        [Description("Minor Error")]
        MinorError = 3,

        [Description("Serious Error")]
        SeriousError = 4
    }

    public delegate void ErrorEventHandler(ErrorEventArgs errorEventArgs);
}
