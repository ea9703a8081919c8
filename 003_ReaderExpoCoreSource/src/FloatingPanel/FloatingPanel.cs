using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using TORRADOR.Readers.FullPage;
using ReaderExpoCore.Source.Reader;
using ReaderExpoCore.Source.Utils;
using ReaderExpoCore.Source.FloatingWindow;
using System.Windows.Forms;

namespace ReaderExpoCore.Source.FloatingPanel
{
    /// <summary>
    /// FloatingPanel class for Floating Panel
    /// </summary>
    public class FloatingPanel : FloatingWindow.FloatingWindow
    {
        /// <summary>
        /// event to indicate that data timing has started
        /// </summary>
        public event EventHandler<DataTimerEventArgs> OnStartDataTimer;
        /// <summary>
        /// event to indicate that data timing has stopped
        /// </summary>
        public event EventHandler<DataTimerEventArgs> OnStopDataTimer;

        #region Protected Area



        #endregion Protected Area

        #region Private Area

        /// <summary>
        /// The panel id
        /// </summary>
        private EnumContainer prPanelID;

        /// <summary>
        /// the reauired features for the panel
        /// </summary>
        private List<EnumContainer> prRequiredFeatures;

        /// <summary>
        /// the stopwatch we use for timing data fetches
        /// </summary>
        private Stopwatch prDataStopwatch;

        /// <summary>
        /// flag to hold the timer state
        /// </summary>
        private Boolean prDataTimerStarted;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion Private Area

        #region Public Area

        /// <summary>
        /// FloatingPanel class
        /// </summary>
        /// <param name="aPanelID">The panel id</param>
        /// <param name="aCaption">The caption to name the panel</param>
        /// <param name="aCapabilities">Additional capabilities of the panel</param>
        /// <param name="aFeatures">The required features for the panel</param>
        public FloatingPanel(EnumContainer aPanelID, string aCaption, Capability aCapabilities, EnumContainer[] aFeatures)
            : base(aPanelID, aCaption, aCapabilities | Capability.ShowSubCaption)
        {
            // ShowSubCaption is always added because the sub caption shows the timing result.
            this.prPanelID = aPanelID;
            InitializeComponent();

            this.prRequiredFeatures = new List<EnumContainer>();
            // A null feature array throws ArgumentNullException. An empty one means activation
            // subscribes to no features.
            this.prRequiredFeatures.AddRange(aFeatures);

            this.prDataStopwatch = new Stopwatch();

            this.prDataTimerStarted = false;
        }

        /// <summary>
        /// required for designer
        /// </summary>
        public FloatingPanel()
        {
            // This constructor leaves the feature list and the stopwatch null. A panel built with
            // it cannot have its features activated or be timed.
            InitializeComponent();
        }

        /// <summary>
        /// PanelID property
        /// </summary>
        public EnumContainer PanelID
        {
            get
            {
                return this.prPanelID;
            }
        }

        /// <summary>
        /// RequiredFeatures property
        /// </summary>
        public List<EnumContainer> RequiredFeatures
        {
            get
            {
                return this.prRequiredFeatures;
            }
            set
            {
                this.prRequiredFeatures = value;
            }
        }

        /// <summary>
        /// event called when panel activated
        /// </summary>
        public override void OnActivation()
        {
            base.OnActivation();
            // Clears any timing result left from an earlier read.
            this.SubCaption = "";
        }

        /// <summary>
        /// The DocFound event handler method
        /// </summary>
        public virtual void OnDocFound()
        {
            // Document timing starts when the document is found, not when its data starts, so it
            // covers the whole read.
            StartDataTimer();
        }

        /// <summary>
        /// The DocumentDataStart event handler method
        /// </summary>
        public virtual void OnStartOfDocumentData()
        {
            // Clears the previous content but leaves a timer started by OnDocFound running.
            this.ClearContent();
        }

        /// <summary>
        /// The DocumentDataComplete event handler method
        /// </summary>
        public virtual void OnEndOfDocumentData()
        {
            StopDataTimer();
        }

        /// <summary>
        /// The SwipeDataStart event handler method
        /// </summary>
        public virtual void OnStartOfSwipeData()
        {
            this.ClearContent();
            // Swipe timing starts with the swipe data itself.
            StartDataTimer();
        }

        /// <summary>
        /// The SwipeDataComplete event handler method
        /// </summary>
        public virtual void OnEndOfSwipeData()
        {
            StopDataTimer();
        }

        /// <summary>
        /// The UHFComplete event handler method
        /// </summary>
        public virtual void OnUHFComplete()
        {
        }

        /// <summary>
        /// flag whether their is new data available
        /// </summary>
        /// <returns>boolean telling whether the panel cosnidered complete</returns>
        public virtual Boolean IsAllDataReceived()
        {
            // The base panel never reports completion, so its timer stops only on the end-of-data
            // events.
            return false;
        }

        /// <summary>
        /// The event handler for data
        /// </summary>
        /// <param name="aData">The reader data that is returned</param>
        public void ReceiveDataEvent(ReaderData aData)
        {
            ProcessData(aData);
            // Checked after ProcessData, so the stop time includes processing of the last item.
            if (IsAllDataReceived())
            {
                StopDataTimer();
            }
        }

        /// <summary>
        /// Processes data received from the reader driver.
        /// </summary>
        /// <param name="aData">The reader data</param>
        public virtual void ProcessData(ReaderData aData)
        {
        }

        public virtual void ExtractReaderSettings(ref ReaderSettings aSettings)
        {
        }

        /// <summary>
        /// Makes the stopwatch start counting to hightlight speed of the reader
        /// </summary>
        protected void StartDataTimer()
        {
            // A second start while the timer runs is ignored, so the time counts from the first
            // start event.
            if (!prDataTimerStarted)
            {
                this.prDataTimerStarted = true;

                this.SubCaption = "";

                // Reset before Start so each read is timed from zero.
                this.prDataStopwatch.Reset();
                this.prDataStopwatch.Start();
                if (OnStartDataTimer != null)
                {
                    OnStartDataTimer(this, new DataTimerEventArgs() { StopWatch = this.prDataStopwatch });
                }
            }
        }

        /// <summary>
        /// Makes the stopwatch stop counting
        /// </summary>
        protected void StopDataTimer()
        {
            // Stopping an idle timer does nothing. When a panel has already reported completion,
            // the later end-of-data event keeps the first result.
            if (prDataTimerStarted)
            {
                this.prDataTimerStarted = false;

                this.prDataStopwatch.Stop();

                if (OnStopDataTimer != null)
                {
                    // A subscriber takes over showing the result, and the sub caption stays empty
                    // as StartDataTimer left it.
                    OnStopDataTimer(this, new DataTimerEventArgs() { StopWatch = this.prDataStopwatch });
                }
                else
                {
                    // Shown in seconds to two places, e.g. 1234 ms becomes 1.234 and then "1.23
                    // Seconds". Math.Round rounds midpoints to even.
                    this.SubCaption = String.Format("{0} Seconds", Math.Round(this.prDataStopwatch.ElapsedMilliseconds / 1000.0, 2));
                }
            }
        }
        #endregion Public Area

        #region Event Handlers

        #endregion Event Handlers

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.HeaderArea.SuspendLayout();
            this.Main.SuspendLayout();
            this.SuspendLayout();

            // FloatingPanel
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "FloatingPanel";
            this.HeaderArea.ResumeLayout(false);
            this.Main.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
