using System.Diagnostics;
using System;

namespace ReaderExpoCore.Source.FloatingPanel
{
    /// <summary>
    /// holds the arguments for data elapsed event
    /// </summary>
    public class DataTimerEventArgs : EventArgs
    {
        /// <summary>
        /// StopWatch is the panel's own Stopwatch, not a copy, and the panel's next StartDataTimer
        /// resets it.
        /// </summary>
        public DataTimerEventArgs()
        {

        }
        /// <summary>
        /// hold the stopwatch object
        /// </summary>
        public Stopwatch StopWatch { get; set; }


    }
}
