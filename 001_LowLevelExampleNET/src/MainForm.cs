namespace LowLevelExample.NET
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using System.ComponentModel;

    using TORRADOR.Readers;
    using TORRADOR.Readers.FullPage;
    using TORRADOR.Readers.FullPage.LowLevel;
    using TORRADOR.Readers.Modules;
    using Reader = TORRADOR.Readers.Modules.Reader;
    using DataDelegate = TORRADOR.Readers.FullPage.LowLevel.DataDelegate;
    using EventDelegate = TORRADOR.Readers.FullPage.LowLevel.EventDelegate;

    /// <summary>
    /// MainForm
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Constants
        /// <summary>
        /// Get EPC Sequence No for Test GUI
        /// </summary>
        private const int SEQ_NO_UHF_GETEPC = 1;

        /// <summary>
        /// Get TID Sequence No for Test GUI
        /// </summary>
        private const int SEQ_NO_UHF_GETTID = 2;

        /// <summary>
        /// Get Memory Bank Sequence No for Test GUI
        /// </summary>
        private const int SEQ_NO_UHF_GETMEM = 3;

        /// <summary>
        /// Get Tags in Field Sequence No for Test GUI
        /// </summary>
        private const int SEQ_NO_UHF_GETTAGSINFIELD = 4;

        /// <summary>
        /// Get Tag Memory From Map Sequence No for Test GUI
        /// </summary>
        private const int SEQ_NO_UHF_GETTAGMEMFROMMAP = 5;
        #endregion

        #region Private members
        private System.ComponentModel.IContainer components;
        private TabControl tabControlMain;
        private TabPage tabPageDocRead;
        private Button ReadDocument;
        private System.Windows.Forms.Button Shutdown;
        private System.Windows.Forms.Button Initialise;
        private System.Windows.Forms.Label Codeline;
        private System.Windows.Forms.TabPage tabPageUHF;
        private System.Windows.Forms.Button buttonInitUHF;
        private System.Windows.Forms.Button buttonGetEPC;
        private System.Windows.Forms.Button buttonGetTID;
        private System.Windows.Forms.Button buttonGetMemoryBank;
        private System.Windows.Forms.Button buttonShutdownUHF;
        private TextBox txtUHFOutput;
        private ComboBox comboUHFMemoryBank;
        private Label labelUHFMemoryBank;
        private NumericUpDown numudUHFLength;
        private NumericUpDown numudUHFOffset;
        private Label labelUHFOffset;
        private Label labelUHFLength;
        private Button buttonGetTagsInField;
        private Button buttonGetMemoryFromMap;
        private System.Windows.Forms.PictureBox VisibleImageSide2;
        private PictureBox VisibleImage;
        private Button buttonEjectDocument;

        /// <summary>
        /// Set once logging, settings and the error handler are all in place; cleared by
        /// Shutdown_Click.
        /// </summary>
        private bool prLoggingInitialised;

        /// <summary>
        /// The document position for side 1
        /// (Whether two-sided support is enabled or not)
        /// </summary>
        private Box puDocPosition;

        /// <summary>
        /// The document position for side 2
        /// (Only valid when two-sided support is enabled)
        /// </summary>
        private Box puDocPositionSide2;

        /// <summary>
        /// The RF PASSPORT_APPLICATION that is currently selected
        /// </summary>
        private RF.PASSPORT_APPLICATION puCurrentApp;
        /// <summary>
        /// Its name in unmanaged memory, handed to the chip as aParam; freed when replaced
        /// </summary>
        private IntPtr puCurrentAppParam = IntPtr.Zero;
        private System.Windows.Forms.TabPage tabPageRFData;
        private System.Windows.Forms.PictureBox RFPhotoImage;

        /// <summary>
        /// The data callback
        /// </summary>
        private DataDelegate theDataCallback;

        /// <summary>
        /// The event callback
        /// </summary>
        private EventDelegate theEventCallback;

        /// <summary>
        /// The error callback
        /// </summary>
        private ErrorDelegate theErrorCallback;

        /// <summary>
        /// The postprocessing callback
        /// </summary>
        private DataDelegate thePostProcessImageCallback;

        /// <summary>
        /// Are we doing RF?
        /// </summary>
        private bool doRF = false;

        /// <summary>
        /// Filled by Reader.LoadSettings; its sub-structures are passed by ref to the SDK calls
        /// throughout.
        /// </summary>
        private ReaderSettings puSettings;
        /// <summary>
        /// Written by ReadCodeline and ReadCodelineTwoSided.
        /// </summary>
        private bool puTooLight;
        private bool puUpsideDown;
        private bool puDocRearSide;
        private int puThresholdUsed;
        private int puDirtPosition;

        /// <summary>
        /// Are using two-sided support and have taken the 
        /// picture for the first side of the document?
        /// </summary>
        private bool receivedFirstImage = false;
        #endregion



        [DllImport("RdrDevTools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern bool DocReader_ReadFile(string fileName, byte[] fileBuffer, ref int fileBufferLen);

        /// <summary>
        /// One lock per callback kind, so data, event, error and image callbacks do not wait on
        /// each other.
        /// </summary>
        object dataCallbackLock = new object();
        object eventCallbackLock = new object();
        object errorCallbackLock = new object();
        object imageCallbackLock = new object();

        /// <summary>
        /// Storage of pointer to detected document data
        /// Used for 2-sided support when the 2 images
        /// of the document (mrz codeline, which is on the side 2)
        /// are read at different times
        /// </summary>
        private IntPtr firstDataPtr = IntPtr.Zero;



        /// <summary>
        /// The public constructor
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            // Disabling everything also disables Initialise, which is why it has to be re-enabled
            // straight afterwards.
            EnableControls(false);
            // We can only enable high level initialise.  The user must explicitly
            // choose to initialise the UHF component
            Initialise.Enabled = true;
            // The four delegates are created once and held in fields, so the instances given to
            // SetErrorHandler, OpenEx, SelectApplication and the RF commands stay referenced for
            // the life of the form.
            theDataCallback = new DataDelegate(DataCallbackThreadHelper);
            theEventCallback = new EventDelegate(EventCallbackThreadHelper);
            theErrorCallback = new ErrorDelegate(ErrorThreadHelperCallback);
            thePostProcessImageCallback = new DataDelegate(PostProcessThreadHelperCallback);
        }// end public constructor


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param> 
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }



        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControlMain = new System.Windows.Forms.TabControl();
            this.tabPageDocRead = new System.Windows.Forms.TabPage();
            this.buttonEjectDocument = new System.Windows.Forms.Button();
            this.VisibleImageSide2 = new System.Windows.Forms.PictureBox();
            this.VisibleImage = new System.Windows.Forms.PictureBox();
            this.ReadDocument = new System.Windows.Forms.Button();
            this.Shutdown = new System.Windows.Forms.Button();
            this.Initialise = new System.Windows.Forms.Button();
            this.Codeline = new System.Windows.Forms.Label();
            this.tabPageUHF = new System.Windows.Forms.TabPage();
            this.buttonGetMemoryFromMap = new System.Windows.Forms.Button();
            this.buttonGetTagsInField = new System.Windows.Forms.Button();
            this.labelUHFLength = new System.Windows.Forms.Label();
            this.labelUHFOffset = new System.Windows.Forms.Label();
            this.numudUHFOffset = new System.Windows.Forms.NumericUpDown();
            this.numudUHFLength = new System.Windows.Forms.NumericUpDown();
            this.labelUHFMemoryBank = new System.Windows.Forms.Label();
            this.comboUHFMemoryBank = new System.Windows.Forms.ComboBox();
            this.txtUHFOutput = new System.Windows.Forms.TextBox();
            this.buttonShutdownUHF = new System.Windows.Forms.Button();
            this.buttonGetMemoryBank = new System.Windows.Forms.Button();
            this.buttonGetTID = new System.Windows.Forms.Button();
            this.buttonGetEPC = new System.Windows.Forms.Button();
            this.buttonInitUHF = new System.Windows.Forms.Button();
            this.tabPageRFData = new System.Windows.Forms.TabPage();
            this.RFPhotoImage = new System.Windows.Forms.PictureBox();
            this.tabControlMain.SuspendLayout();
            this.tabPageDocRead.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.VisibleImageSide2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.VisibleImage)).BeginInit();
            this.tabPageUHF.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numudUHFOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numudUHFLength)).BeginInit();
            this.tabPageRFData.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.RFPhotoImage)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControlMain
            // 
            this.tabControlMain.Controls.Add(this.tabPageDocRead);
            this.tabControlMain.Controls.Add(this.tabPageUHF);
            this.tabControlMain.Controls.Add(this.tabPageRFData);
            this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlMain.Location = new System.Drawing.Point(0, 0);
            this.tabControlMain.Name = "tabControlMain";
            this.tabControlMain.SelectedIndex = 0;
            this.tabControlMain.Size = new System.Drawing.Size(811, 398);
            this.tabControlMain.TabIndex = 0;
            // 
            // tabPageDocRead
            // 
            this.tabPageDocRead.Controls.Add(this.buttonEjectDocument);
            this.tabPageDocRead.Controls.Add(this.VisibleImageSide2);
            this.tabPageDocRead.Controls.Add(this.VisibleImage);
            this.tabPageDocRead.Controls.Add(this.ReadDocument);
            this.tabPageDocRead.Controls.Add(this.Shutdown);
            this.tabPageDocRead.Controls.Add(this.Initialise);
            this.tabPageDocRead.Controls.Add(this.Codeline);
            this.tabPageDocRead.Location = new System.Drawing.Point(4, 22);
            this.tabPageDocRead.Name = "tabPageDocRead";
            this.tabPageDocRead.Size = new System.Drawing.Size(803, 372);
            this.tabPageDocRead.TabIndex = 0;
            this.tabPageDocRead.Text = "Doc Read";
            // 
            // buttonEjectDocument
            // 
            this.buttonEjectDocument.Location = new System.Drawing.Point(12, 118);
            this.buttonEjectDocument.Name = "buttonEjectDocument";
            this.buttonEjectDocument.Size = new System.Drawing.Size(152, 23);
            this.buttonEjectDocument.TabIndex = 13;
            this.buttonEjectDocument.Text = "Eject Document";
            this.buttonEjectDocument.Click += new System.EventHandler(this.buttonEjectDocument_Click);
            // 
            // VisibleImageSide2
            // 
            this.VisibleImageSide2.Location = new System.Drawing.Point(499, 24);
            this.VisibleImageSide2.Name = "VisibleImageSide2";
            this.VisibleImageSide2.Size = new System.Drawing.Size(300, 250);
            this.VisibleImageSide2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.VisibleImageSide2.TabIndex = 12;
            this.VisibleImageSide2.TabStop = false;
            // 
            // VisibleImage
            // 
            this.VisibleImage.Location = new System.Drawing.Point(181, 24);
            this.VisibleImage.Name = "VisibleImage";
            this.VisibleImage.Size = new System.Drawing.Size(300, 250);
            this.VisibleImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.VisibleImage.TabIndex = 11;
            this.VisibleImage.TabStop = false;
            // 
            // ReadDocument
            // 
            this.ReadDocument.Location = new System.Drawing.Point(12, 55);
            this.ReadDocument.Name = "ReadDocument";
            this.ReadDocument.Size = new System.Drawing.Size(152, 23);
            this.ReadDocument.TabIndex = 8;
            this.ReadDocument.Text = "Read Document";
            this.ReadDocument.Click += new System.EventHandler(this.ReadDocument_Click);
            // 
            // Shutdown
            // 
            this.Shutdown.Location = new System.Drawing.Point(12, 86);
            this.Shutdown.Name = "Shutdown";
            this.Shutdown.Size = new System.Drawing.Size(152, 24);
            this.Shutdown.TabIndex = 7;
            this.Shutdown.Text = "Shutdown";
            this.Shutdown.Click += new System.EventHandler(this.Shutdown_Click);
            // 
            // Initialise
            // 
            this.Initialise.Location = new System.Drawing.Point(12, 24);
            this.Initialise.Name = "Initialise";
            this.Initialise.Size = new System.Drawing.Size(152, 23);
            this.Initialise.TabIndex = 6;
            this.Initialise.Text = "Initialise";
            this.Initialise.Click += new System.EventHandler(this.Initialise_Click);
            // 
            // Codeline
            // 
            this.Codeline.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Codeline.Location = new System.Drawing.Point(211, 290);
            this.Codeline.Name = "Codeline";
            this.Codeline.Size = new System.Drawing.Size(544, 64);
            this.Codeline.TabIndex = 10;
            // 
            // tabPageUHF
            // 
            this.tabPageUHF.Controls.Add(this.buttonGetMemoryFromMap);
            this.tabPageUHF.Controls.Add(this.buttonGetTagsInField);
            this.tabPageUHF.Controls.Add(this.labelUHFLength);
            this.tabPageUHF.Controls.Add(this.labelUHFOffset);
            this.tabPageUHF.Controls.Add(this.numudUHFOffset);
            this.tabPageUHF.Controls.Add(this.numudUHFLength);
            this.tabPageUHF.Controls.Add(this.labelUHFMemoryBank);
            this.tabPageUHF.Controls.Add(this.comboUHFMemoryBank);
            this.tabPageUHF.Controls.Add(this.txtUHFOutput);
            this.tabPageUHF.Controls.Add(this.buttonShutdownUHF);
            this.tabPageUHF.Controls.Add(this.buttonGetMemoryBank);
            this.tabPageUHF.Controls.Add(this.buttonGetTID);
            this.tabPageUHF.Controls.Add(this.buttonGetEPC);
            this.tabPageUHF.Controls.Add(this.buttonInitUHF);
            this.tabPageUHF.Location = new System.Drawing.Point(4, 22);
            this.tabPageUHF.Name = "tabPageUHF";
            this.tabPageUHF.Size = new System.Drawing.Size(803, 372);
            this.tabPageUHF.TabIndex = 1;
            this.tabPageUHF.Text = "UHF";
            // 
            // buttonGetMemoryFromMap
            // 
            this.buttonGetMemoryFromMap.Location = new System.Drawing.Point(15, 140);
            this.buttonGetMemoryFromMap.Name = "buttonGetMemoryFromMap";
            this.buttonGetMemoryFromMap.Size = new System.Drawing.Size(149, 23);
            this.buttonGetMemoryFromMap.TabIndex = 13;
            this.buttonGetMemoryFromMap.Text = "Get Memory From Map";
            this.buttonGetMemoryFromMap.Click += new System.EventHandler(this.buttonGetMemoryFromMap_Click);
            // 
            // buttonGetTagsInField
            // 
            this.buttonGetTagsInField.Location = new System.Drawing.Point(15, 111);
            this.buttonGetTagsInField.Name = "buttonGetTagsInField";
            this.buttonGetTagsInField.Size = new System.Drawing.Size(152, 23);
            this.buttonGetTagsInField.TabIndex = 12;
            this.buttonGetTagsInField.Text = "Get Tags in Field";
            this.buttonGetTagsInField.Click += new System.EventHandler(this.buttonGetTagsInField_Click);
            // 
            // labelUHFLength
            // 
            this.labelUHFLength.Location = new System.Drawing.Point(208, 224);
            this.labelUHFLength.Name = "labelUHFLength";
            this.labelUHFLength.Size = new System.Drawing.Size(48, 23);
            this.labelUHFLength.TabIndex = 11;
            this.labelUHFLength.Text = "Length:";
            // 
            // labelUHFOffset
            // 
            this.labelUHFOffset.Location = new System.Drawing.Point(144, 224);
            this.labelUHFOffset.Name = "labelUHFOffset";
            this.labelUHFOffset.Size = new System.Drawing.Size(40, 23);
            this.labelUHFOffset.TabIndex = 10;
            this.labelUHFOffset.Text = "Offset:";
            // 
            // numudUHFOffset
            // 
            this.numudUHFOffset.Location = new System.Drawing.Point(144, 248);
            this.numudUHFOffset.Name = "numudUHFOffset";
            this.numudUHFOffset.Size = new System.Drawing.Size(48, 20);
            this.numudUHFOffset.TabIndex = 9;
            // 
            // numudUHFLength
            // 
            this.numudUHFLength.Location = new System.Drawing.Point(200, 248);
            this.numudUHFLength.Name = "numudUHFLength";
            this.numudUHFLength.Size = new System.Drawing.Size(48, 20);
            this.numudUHFLength.TabIndex = 8;
            // 
            // labelUHFMemoryBank
            // 
            this.labelUHFMemoryBank.Location = new System.Drawing.Point(12, 224);
            this.labelUHFMemoryBank.Name = "labelUHFMemoryBank";
            this.labelUHFMemoryBank.Size = new System.Drawing.Size(100, 23);
            this.labelUHFMemoryBank.TabIndex = 7;
            this.labelUHFMemoryBank.Text = "Memory Bank:";
            // 
            // comboUHFMemoryBank
            // 
            this.comboUHFMemoryBank.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboUHFMemoryBank.Items.AddRange(new object[] {
										"Reserved",
										"EPC",
										"TID",
										"User"});
            this.comboUHFMemoryBank.Location = new System.Drawing.Point(12, 248);
            this.comboUHFMemoryBank.Name = "comboUHFMemoryBank";
            this.comboUHFMemoryBank.Size = new System.Drawing.Size(121, 21);
            this.comboUHFMemoryBank.TabIndex = 6;
            // 
            // txtUHFOutput
            // 
            this.txtUHFOutput.Location = new System.Drawing.Point(264, 72);
            this.txtUHFOutput.Multiline = true;
            this.txtUHFOutput.Name = "txtUHFOutput";
            this.txtUHFOutput.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtUHFOutput.Size = new System.Drawing.Size(480, 272);
            this.txtUHFOutput.TabIndex = 5;
            // 
            // buttonShutdownUHF
            // 
            this.buttonShutdownUHF.Location = new System.Drawing.Point(184, 24);
            this.buttonShutdownUHF.Name = "buttonShutdownUHF";
            this.buttonShutdownUHF.Size = new System.Drawing.Size(152, 23);
            this.buttonShutdownUHF.TabIndex = 4;
            this.buttonShutdownUHF.Text = "Shutdown";
            this.buttonShutdownUHF.Click += new System.EventHandler(this.buttonShutdownUHF_Click);
            // 
            // buttonGetMemoryBank
            // 
            this.buttonGetMemoryBank.Location = new System.Drawing.Point(12, 184);
            this.buttonGetMemoryBank.Name = "buttonGetMemoryBank";
            this.buttonGetMemoryBank.Size = new System.Drawing.Size(152, 23);
            this.buttonGetMemoryBank.TabIndex = 3;
            this.buttonGetMemoryBank.Text = "Get Memory Bank";
            this.buttonGetMemoryBank.Click += new System.EventHandler(this.buttonGetMemoryBank_Click);
            // 
            // buttonGetTID
            // 
            this.buttonGetTID.Location = new System.Drawing.Point(12, 82);
            this.buttonGetTID.Name = "buttonGetTID";
            this.buttonGetTID.Size = new System.Drawing.Size(152, 23);
            this.buttonGetTID.TabIndex = 2;
            this.buttonGetTID.Text = "Get Tag ID";
            this.buttonGetTID.Click += new System.EventHandler(this.buttonGetTID_Click);
            // 
            // buttonGetEPC
            // 
            this.buttonGetEPC.Location = new System.Drawing.Point(12, 53);
            this.buttonGetEPC.Name = "buttonGetEPC";
            this.buttonGetEPC.Size = new System.Drawing.Size(152, 23);
            this.buttonGetEPC.TabIndex = 1;
            this.buttonGetEPC.Text = "Get EPC";
            this.buttonGetEPC.Click += new System.EventHandler(this.buttonGetEPC_Click);
            // 
            // buttonInitUHF
            // 
            this.buttonInitUHF.Location = new System.Drawing.Point(12, 24);
            this.buttonInitUHF.Name = "buttonInitUHF";
            this.buttonInitUHF.Size = new System.Drawing.Size(152, 23);
            this.buttonInitUHF.TabIndex = 0;
            this.buttonInitUHF.Text = "Initialise";
            this.buttonInitUHF.Click += new System.EventHandler(this.buttonInitUHF_Click);
            // 
            // tabPageRFData
            // 
            this.tabPageRFData.BackColor = System.Drawing.SystemColors.Control;
            this.tabPageRFData.Controls.Add(this.RFPhotoImage);
            this.tabPageRFData.Location = new System.Drawing.Point(4, 22);
            this.tabPageRFData.Name = "tabPageRFData";
            this.tabPageRFData.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageRFData.Size = new System.Drawing.Size(803, 372);
            this.tabPageRFData.TabIndex = 1;
            this.tabPageRFData.Text = "RF Data";
            // 
            // RFPhotoImage
            // 
            this.RFPhotoImage.Location = new System.Drawing.Point(21, 19);
            this.RFPhotoImage.Name = "RFPhotoImage";
            this.RFPhotoImage.Size = new System.Drawing.Size(143, 141);
            this.RFPhotoImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.RFPhotoImage.TabIndex = 12;
            this.RFPhotoImage.TabStop = false;
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(811, 398);
            this.Controls.Add(this.tabControlMain);
            this.Name = "MainForm";
            this.Text = "Page Reader Low Level Example - .NET";
            this.tabControlMain.ResumeLayout(false);
            this.tabPageDocRead.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.VisibleImageSide2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.VisibleImage)).EndInit();
            this.tabPageUHF.ResumeLayout(false);
            this.tabPageUHF.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numudUHFOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numudUHFLength)).EndInit();
            this.tabPageRFData.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.RFPhotoImage)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion



        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }



        /// <summary>
        /// Enable/Disable controls
        /// </summary>
        /// <param name="aEnable">Wether to enable the buttons or not</param>
        void EnableControls(bool aEnable)
        {
            // Doc Read
            Initialise.Enabled = aEnable;
            ReadDocument.Enabled = aEnable;
            Shutdown.Enabled = aEnable;

            // UHF
            buttonInitUHF.Enabled = aEnable;
            buttonGetEPC.Enabled = aEnable;
            buttonGetTID.Enabled = aEnable;
            buttonGetTagsInField.Enabled = aEnable;
            buttonGetMemoryFromMap.Enabled = aEnable;
            buttonGetMemoryBank.Enabled = aEnable;
            buttonShutdownUHF.Enabled = aEnable;

            buttonEjectDocument.Enabled = aEnable;
        }


        /// <summary>
        /// Initialises the Error Handler and Logging
        /// </summary>
        ErrorCode InitialiseErrorHandlerAndLogging()
        {
            // Both the doc-read and the UHF Initialise buttons call this, so settings are loaded
            // and the error handler registered once only; a later call returns SUCCESS without
            // reloading puSettings.
            ErrorCode    aErrorCode = ErrorCode.SUCCESS;

            // Only initialise if not already initialised
            if (!prLoggingInitialised)
            {
                // Initialise logging
                aErrorCode = Reader.InitialiseLogging(true, 5, -1, "LowLevelExample.Net.log");
               
                // Settings are loaded only when logging started.
                if (aErrorCode == ErrorCode.SUCCESS)
                {
                    // load settings for use in the processing
                    aErrorCode = Reader.LoadSettings(out puSettings);
                }

                // The flag is set only when both steps succeeded, so a failed attempt is redone in
                // full on the next call.
                if (aErrorCode == ErrorCode.SUCCESS)
                {
                    Reader.SetErrorHandler(theErrorCallback, IntPtr.Zero);
                    prLoggingInitialised = true;
                }
            }

            return aErrorCode;
        }


        // Document Read tab callback handlers

        /// <summary>
        /// Initialise click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Initialise_Click(object sender, System.EventArgs e)
        {
            // disable all buttons while running the initialisation
            EnableControls(false);

            // Initialise error handling and logging
            ErrorCode    aErrorCode = InitialiseErrorHandlerAndLogging();

            // On failure every control is enabled again so the user can retry.
            if( aErrorCode != ErrorCode.SUCCESS )
            {
                MessageBox.Show( "" + aErrorCode, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop );

                EnableControls(true);
                return;
            }

            // Initialise camera
            aErrorCode = Camera.Initialise(ref puSettings.puCameraSettings, puSettings.puReaderDir, false);

            // Initialise signals
            aErrorCode = Signals.Initialise(puSettings.puReaderDir, puSettings.puCfgDir);

            // Initialise imaging
            aErrorCode = Imaging.Initialise(ref puSettings.puCameraSettings, puSettings.puReaderDir, ref puSettings.puDirtDetectSettings, ref puSettings.puImageSettings);

            // Signal init
            aErrorCode = Signals.SignalEvent(puSettings.puSoundSettings, puSettings.puLedSettings, Signal.INIT);

            // Initialise RF
            doRF = false;
            // Only this result is examined: it alone decides doRF, which gates RF.OpenEx after
            // each codeline, RF.Shutdown, and whether the RF Data tab is kept.
            aErrorCode = RF.Initialise(puSettings.puRFIDSettings,
                null, null,
                false, false, IntPtr.Zero);

            // Check return code of initialise rf
            if (aErrorCode == ErrorCode.SUCCESS)
            {
                doRF = true;
            }

            // set all buttons enabled
            EnableControls( true );

            if ( !doRF )
            {
                // Once removed, the RF Data tab is not added back by a later successful
                // Initialise.
                tabControlMain.TabPages.Remove( tabPageRFData );
            }
            
            // This has to follow EnableControls(true), which has just enabled the eject button; it
            // stays enabled only when the camera is set for split images.
            buttonEjectDocument.Enabled = puSettings.puCameraSettings.puSplitImage;
        }// end Initialise_Click


        /// <summary>
        /// Shutdown click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Shutdown_Click(object sender, System.EventArgs e)
        {
            // Remove any cached data
            Reader.DestroyCachedData();

            // Cancel any existing queues
            if (RF.IsInitialised())
            {
                RF.CancelQueue();
            }
            // Queued commands are cancelled before each module is shut down; the RF queue only
            // when RF reports itself initialised.
            Imaging.CancelQueue();
            Camera.CancelQueue();

            // Shutdown the imaging
            Imaging.Shutdown();

            // Shutdown the camera
            Camera.Shutdown();

            // Shutdown signals
            Signals.Shutdown();

            // Shutdown RF
            if (doRF)
            {
                // Gated on doRF, which is true only when RF.Initialise returned SUCCESS.
                RF.Shutdown();
            }

            // Shutdown logging system
            Reader.ShutdownLogging();
            // Logging is shut down after all modules. Clearing the flag makes the next Initialise
            // reload settings and register the error handler again.
            prLoggingInitialised = false;

            // set all buttons disabled
            EnableControls( false );
            // Without this the form could not be initialised again after a shutdown.
            Initialise.Enabled = true;
        }//end Shutdown_Click


        /// <summary>
        /// ReadDocument click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ReadDocument_Click(object sender, System.EventArgs e)
        {
            // Remove any results cached from previous runs
            Reader.DestroyCachedData();
          
            // Cancel any RF or imaging commands that have not yet been processed
            if (RF.IsInitialised())
            {
                // Commands still queued from an earlier document are cleared before new ones are
                // requested.
                RF.CancelQueue();
            }
            Imaging.CancelQueue();
            Camera.CancelQueue();

            // Set currently selected app to none
            puCurrentApp = RF.PASSPORT_APPLICATION.NOT_SELECTED;

            // find out whether the document is already located
            bool initialised = false;

            // The same query is made twice with the same arguments; initialised is read after the
            // second.
            Camera.LocateDocumentTwoSided(false, false, ref puDocPosition, ref puDocPositionSide2, ref initialised, ref puSettings.puCameraSettings, ref puSettings.puOcrUserSettings, ref puSettings.puDocDetectSettings, true, null, ref puSettings.puDocumentPositionSettings, ref puSettings.puDocumentPositionSettingsSide2, ref puSettings.puImageSettings);
            Camera.LocateDocumentTwoSided(false, false, ref puDocPosition, ref puDocPositionSide2, ref initialised, ref puSettings.puCameraSettings, ref puSettings.puOcrUserSettings, ref puSettings.puDocDetectSettings, true, null, ref puSettings.puDocumentPositionSettings, ref puSettings.puDocumentPositionSettingsSide2, ref puSettings.puImageSettings);

            // When the document is already located, detection is skipped and DocDetectCallback
            // runs at once on this thread with SUCCESS, as if detection had completed.
            if (initialised)
            {
                DocDetectCallback(IntPtr.Zero, EventCode.SUCCESS);
            }
            else
            {
                // start document detection
                if (puSettings.puCameraSettings.puSplitImage)
                {
                    // DocDetectCallback is passed for both event delegates, so either outcome
                    // reaches the same method, which acts only on SUCCESS. Neither call requests
                    // an eject.
                    Camera.DetectDocumentTwoSided(false, false, false, ref puDocPosition, ref puDocPositionSide2, ref puSettings.puCameraSettings, ref puSettings.puOcrUserSettings, ref puSettings.puDocDetectSettings, new EventDelegate(DocDetectCallback), new EventDelegate(DocDetectCallback), null, IntPtr.Zero, null, ref puSettings.puDocumentPositionSettings, ref puSettings.puDocumentPositionSettingsSide2, ref puSettings.puImageSettings, EjectMode.EJECT_MODE_NONE);
                }
                else
                {
                    Camera.DetectDocument(false, false, false, ref puDocPosition, ref puSettings.puCameraSettings, ref puSettings.puOcrUserSettings, ref puSettings.puDocDetectSettings, new EventDelegate(DocDetectCallback), new EventDelegate(DocDetectCallback), null, IntPtr.Zero, null, ref puSettings.puDocumentPositionSettings, ref puSettings.puImageSettings, EjectMode.EJECT_MODE_NONE);
                }
            }
        }//end ReadDocument_Click




        /// <summary>
        /// Called when document detection command has completed
        /// </summary>
        /// <param name="aParam">Not Used</param>
        /// <param name="aEventType">Event argument</param>
        void DocDetectCallback(IntPtr aParam, EventCode aEventType)
        {
            try
            {
                // Any event other than SUCCESS takes no pictures, and the read ends here without a
                // message.
                if (aEventType == EventCode.SUCCESS )
                {
                    // take picture - ir
                    int aSequenceNum = (int)ImageType.IR_IMAGE;
                    // The sequence number is the ImageType value; TakeSnapshotCallback and
                    // PostProcessCallback use it to tell IR from visible. IR is requested before
                    // visible.
                    Camera.TakeSnapshot(false, aSequenceNum, (int)SnapshotFlags.PUBLIC_SNAPSHOT_FLAGS, ref puSettings.puCameraSettings.ir, ref puSettings.puCameraSettings, new DataDelegate(TakeSnapshotCallback), IntPtr.Zero, aSequenceNum, null);

                    // take a picture - visible
                    aSequenceNum = (int)ImageType.VIS_IMAGE;
                    Camera.TakeSnapshot(false, aSequenceNum, (int)SnapshotFlags.PUBLIC_SNAPSHOT_FLAGS, ref puSettings.puCameraSettings.vis, ref puSettings.puCameraSettings, new DataDelegate(TakeSnapshotCallback), IntPtr.Zero, aSequenceNum, null);
                }
            }
            catch (Exception aException)
            {
                MessageBox.Show( aException.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop );
            }
        }



        /// <summary>
        /// Called when taking a snapshot has completed
        /// </summary>
        /// <param name="aParam">Not Used</param>
        /// <param name="aSequenceNum">Identifies visible or IR picture</param>        
        /// <param name="aDataType">Format of image</param>        
        /// <param name="aDataLength">Length of image in bytes</param>        
        /// <param name="aDataPtr">Pointer to image</param>
        void TakeSnapshotCallback(IntPtr aParam, int aSequenceNum, DataFormat aDataType, int aDataLength, IntPtr aDataPtr)
        {
            try
            {
                // The defaults describe the IR image; the visible branch below overrides them, so
                // visibleSplit is -1 for IR and 2 for visible.
                bool wantColourFromNIR = false;
                int visibleSplit = -1;
                int aFullCMatrix = puSettings.puCameraSettings.ir.cmatrix;
                // 0x1B sets bits 0, 1, 3 and 4 (values 1, 2, 8 and 16).
                int aPostProcessOptions = 0x0000001B; //0x0000001B == 11011(bin)

                float aFullGammaValue = 1;

                if (aSequenceNum == (int)ImageType.VIS_IMAGE)
                {
                    wantColourFromNIR = true;
                    visibleSplit = 2;
                    aFullCMatrix = puSettings.puCameraSettings.vis.cmatrix;
                    aFullGammaValue = puSettings.puCameraSettings.vis.gamma;
                }

                // The test reads the visible camera settings for IR and visible images alike.
                // Clearing 0x0002 turns 0x1B into 0x19.
                if (puSettings.puCameraSettings.vis.puHardwareWBG != 0)
                    aPostProcessOptions &= ~0x0002; // disable demosaicing if hardware wbg

                if ((ImageType)aSequenceNum == ImageType.VIS_IMAGE && puSettings.puCameraSettings.puUseTrueColour)
                {
                    // Example with no hardware WBG: 0x1B | 0x2200 = 0x221B, and clearing 0x0900
                    // leaves 0x221B, since neither of its bits was set.
                    aPostProcessOptions |= 0x2200; // set ccm flag
                    aPostProcessOptions &= ~0x0900; // disable auto
                }

                if (puSettings.puCameraSettings.puSplitImage)
                {
                    // reset if an image of the first side has previously been sent
                    receivedFirstImage = false;

                    // set two sided doc flag
                    aPostProcessOptions |= 0x4000;
                    // With the options still at 0x1B, adding 0x4000 gives 0x401B. Results go to
                    // thePostProcessImageCallback with the image type as sequence number.
                    Imaging.PostProcessImageTwoSided(false, aDataPtr, aSequenceNum, (int)SnapshotFlags.PUBLIC_SNAPSHOT_FLAGS, wantColourFromNIR, aPostProcessOptions, visibleSplit, aFullCMatrix, aFullGammaValue, ref puSettings.puCameraSettings, ref puSettings.puDocDetectSettings, ref puDocPosition, ref puDocPositionSide2, thePostProcessImageCallback, IntPtr.Zero, aSequenceNum, null, ref puSettings.puDocumentPositionSettings, ref puSettings.puDocumentPositionSettingsSide2);
                }
                else
                {
                    Imaging.PostProcessImage(false, aDataPtr, aSequenceNum, (int)SnapshotFlags.PUBLIC_SNAPSHOT_FLAGS, wantColourFromNIR, aPostProcessOptions, visibleSplit, aFullCMatrix, aFullGammaValue, ref puSettings.puCameraSettings, ref puSettings.puDocDetectSettings, ref puDocPosition, thePostProcessImageCallback, IntPtr.Zero, aSequenceNum, null, ref puSettings.puDocumentPositionSettings);
                }
            }
            catch (Exception aException)
            {
                MessageBox.Show( aException.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop );
            }
        }



        /// <summary>
        /// Called when post processing snapshot completed - used to let this
        /// thread know the thread that we want the events sent to is not the
        /// same thread as we are in
        /// </summary>
        /// <param name="aParam"></param>
        /// <param name="aSequenceNum"></param>
        /// <param name="aDataType"></param>
        /// <param name="aDataLength"></param>
        /// <param name="aDataPtr"></param>
        void PostProcessThreadHelperCallback(IntPtr aParam, int aSequenceNum, DataFormat aDataType, int aDataLength, IntPtr aDataPtr)
        {
            // Invoke blocks the calling thread until PostProcessCallback has run on the UI thread,
            // so aDataPtr is used before the caller regains control; the return stops the callback
            // running a second time.
            if (InvokeRequired)
            {
                this.Invoke(new DataDelegate(PostProcessCallback), new object[] { aParam, aSequenceNum, aDataType, aDataLength, aDataPtr });

                return;
            }

            PostProcessCallback(aParam, aSequenceNum, aDataType, aDataLength, aDataPtr);            
        }



        /// <summary>
        /// Called when postprocessing snapshot completed
        /// </summary>
        /// <param name="aParam">Not Used</param>
        /// <param name="aSequenceNum">Identifies visible or IR picture</param>
        /// <param name="aDataType">Format of image</param>
        /// <param name="aDataLength">Length of image in bytes</param>
        /// <param name="aDataPtr">Image pointer</param>
        void PostProcessCallback(IntPtr aParam, int aSequenceNum, DataFormat aDataType, int aDataLength, IntPtr aDataPtr)
        {
            lock (imageCallbackLock)
            {
                try
                {
                    if ((ImageType)aSequenceNum == ImageType.VIS_IMAGE)
                    {
                        // In two-sided mode receivedFirstImage alternates: the first visible
                        // result goes to VisibleImage, the next to VisibleImageSide2, and the flag
                        // is false again after each pair. The IR branch below toggles the same
                        // flag, so an IR result arriving between two visible ones changes which
                        // box the next visible image lands in.
                        if(puSettings.puCameraSettings.puSplitImage)
                        {
                            // display image in correct box
                            if (!receivedFirstImage)
                            {
                                // first side
                                DisplayVisibleImageCallback(aParam, aSequenceNum, aDataType, aDataLength, aDataPtr);
                                receivedFirstImage = true;
                            } // end first image - begin second image
                            else
                            {
                                // second side
                                DisplayVisibleImageCallbackSide2(aParam, aSequenceNum, aDataType, aDataLength, aDataPtr);
                                receivedFirstImage = false;
                            }
                        }
                        else
                        {
                            DisplayVisibleImageCallback(aParam, aSequenceNum, aDataType, aDataLength, aDataPtr);
                        }
                    }
                    else if ((ImageType)aSequenceNum == ImageType.IR_IMAGE)
                    {
                        if (puSettings.puCameraSettings.puSplitImage)
                        {
                            // keep the first side until the second side arrives
                            if (!receivedFirstImage)
                            {
                                // Only the pointer to the first IR side is kept, with no copy of
                                // its data, so that data must still be readable when the second
                                // side arrives and ReadCodelineTwoSided is given both pointers.
                                firstDataPtr = aDataPtr;
                                receivedFirstImage = true;
                            }
                            else
                            {
                                bool dummyUsedDocLocation = false;

                                // convert image into something the OCR can use for codeline processing
                                Imaging.ReadCodelineTwoSided(false, firstDataPtr, false, ref puSettings.puOcrSettings, ref puSettings.puOcrUserSettings, ref puDocPosition, ref puTooLight, ref puUpsideDown, ref puThresholdUsed, new DataDelegate(OCRThreadHelperCallback), IntPtr.Zero, 0, null, ref puSettings.puImageSettings, ref puSettings.puDocumentPositionSettings, ref puDirtPosition, aDataPtr, ref dummyUsedDocLocation);
                                
                                receivedFirstImage = false;
                            }
                        }
                        else
                        {
                            // convert image into something the OCR can use for codeline processing
                            Imaging.ReadCodeline(false, aDataPtr, false, ref puSettings.puOcrSettings, ref puSettings.puOcrUserSettings, ref puDocPosition, ref puTooLight, ref puUpsideDown, ref puThresholdUsed, new DataDelegate(OCRThreadHelperCallback), IntPtr.Zero, 0, null, ref puSettings.puImageSettings, ref puSettings.puDocumentPositionSettings, ref puDirtPosition);
                        }
                    }                
                }
                catch (Exception aException)
                {
                    MessageBox.Show( aException.Message, "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Stop );
                }
            }
        }



        /// <summary>
        /// Called when displaying visible image
        /// </summary>
        /// <param name="aParam">Not Used</param>
        /// <param name="aSequenceNum">Identifies visible or IR picture</param>        
        /// <param name="aDataType">Not Used</param>
        /// <param name="aDataLength">Not Used</param>
        /// <param name="aDataPtr">Pointer to visible image data</param>
        void DisplayVisibleImageCallback(IntPtr aParam, int aSequenceNum, DataFormat aDataType, int aDataLength, IntPtr aDataPtr)
        {
            try
            {
                VisibleImage.Image = Imaging.PtrToBitmap(aDataPtr);
            }
            catch (Exception aException)
            {
                MessageBox.Show( aException.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop );
            }
        }



        /// <summary>
        /// Called when displaying visible image of side 2
        /// </summary>
        /// <param name="aParam">Not Used</param>
        /// <param name="aSequenceNum">Identifies visible or IR picture</param>        
        /// <param name="aDataType">Not Used</param>
        /// <param name="aDataLength">Not Used</param>
        /// <param name="aDataPtr">Pointer to visible image data</param>
        void DisplayVisibleImageCallbackSide2(IntPtr aParam, int aSequenceNum, DataFormat aDataType, int aDataLength, IntPtr aDataPtr)
        {
            try
            {
                VisibleImageSide2.Image = Imaging.PtrToBitmap(aDataPtr);
            }
            catch (Exception aException)
            {
                MessageBox.Show( aException.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop );
            }
        }



        /// <summary>
        /// Called to convert event to main thread
        /// </summary>
        /// <param name="aParam"></param>
        /// <param name="aSequenceNum"></param>
        /// <param name="aDataType"></param>
        /// <param name="aDataLength"></param>
        /// <param name="aDataPtr"></param>
        void OCRThreadHelperCallback(IntPtr aParam, int aSequenceNum, DataFormat aDataType, int aDataLength, IntPtr aDataPtr)
        {
            // Same pattern: synchronous Invoke onto the UI thread, then return so OCRCallback runs
            // once.
            if (InvokeRequired)
            {
                this.Invoke(new DataDelegate(OCRCallback), new object[] { aParam, aSequenceNum, aDataType, aDataLength, aDataPtr });

                return;
            }

            OCRCallback(aParam, aSequenceNum, aDataType, aDataLength, aDataPtr);            
        }


        /// <summary>
        /// Codeline callback - display the codeline and open the RF chip
        /// </summary>
        /// <param name="aParam">Not Used</param>
        /// <param name="aSequenceNum">Not Used</param>        
        /// <param name="aDataType">Type of data</param>        
        /// <param name="aDataLen">Length of data</param>        
        /// <param name="aDataPtr">Pointer to codeline result text</param>
        void OCRCallback(IntPtr aParam, int aSequenceNum, DataFormat aDataType, int aDataLen, IntPtr aDataPtr)
        {
            try
            {
                // Do any Display Processing
                if (aDataLen > 0)
                {
                    // The result is copied out of unmanaged memory before it is decoded as ASCII.
                    byte[] pResult = new byte[aDataLen];

                    Marshal.Copy(aDataPtr, pResult, 0, aDataLen);

                    // Convert to a more usable format
                    ASCIIEncoding aEncoding = new ASCIIEncoding();

                    // Display the codeline on multiple lines
                    string codeline = aEncoding.GetString(pResult);
                    // '\r' becomes '\n' for the label only, e.g. "LINE1\rLINE2" becomes
                    // "LINE1\nLINE2".
                    Codeline.Text = codeline.Replace('\r', '\n');

                    // Open the RF chip
                    if (doRF)
                    {
                        // The unmodified codeline, still holding '\r', goes to the chip; only the
                        // label text was changed. The application name is passed as an ANSI string
                        // in unmanaged memory and comes back as aParam in EventCallback, which
                        // branches on it. Straight after ReadDocument_Click it is NOT_SELECTED
                        // here. The previous document's name is freed first.
                        Marshal.FreeHGlobal(puCurrentAppParam);
                        puCurrentAppParam = Marshal.StringToHGlobalAnsi(puCurrentApp.ToString());
                        RF.OpenEx(false, codeline, puSettings.puRFIDSettings.puRFProcessSettings.puAntennaMode, puSettings.puRFIDSettings.puRFProcessSettings.puMaxAPDUAttempts, puSettings.puRFIDSettings.puRFProcessSettings.puDefaultChipBaudRate, true, theEventCallback, puCurrentAppParam, null, 0, puCurrentApp);
                    }
                }
                else
                {
                    // No codeline text: the label is cleared and the chip is not opened.
                    Codeline.Text = "";
                }
            }
            catch (Exception aException)
            {
                MessageBox.Show( aException.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop );
            }
        }



        /// <summary>
        /// Error call back to convert to main thread
        /// </summary>
        /// <param name="aErrorCode">An Error Code</param>
        /// <param name="aErrorMessage">Error code text message</param>
        void ErrorThreadHelperCallback(ErrorCode aErrorCode, string aErrorMessage)
        {
            // Same pattern: ErrorCallback runs once, on the UI thread.
            if (InvokeRequired)
            {
                this.Invoke(new ErrorDelegate(ErrorCallback), new object[] { aErrorCode, aErrorMessage});

                return;
            }

            // call
            ErrorCallback(aErrorCode, aErrorMessage);            
        }



        /// <summary>
        /// Error callback - catch E_PASSPORT_APP_ID_MISMATCH and select the EPASSPORT application
        /// </summary>
        /// <param name="aErrorCode">An Error Code</param>
        /// <param name="aErrorMessage">Error code text message</param>
        void ErrorCallback(ErrorCode aErrorCode, string aErrorMessage)
        {
            lock (errorCallbackLock)
            {
                // If mismatch - as read will fail always select EPASSPORT
                if (aErrorCode == ErrorCode.E_PASSPORT_APP_ID_MISMATCH)
                {
                    // puCurrentApp is set before the call because its name is what
                    // SelectApplication hands back through aParam, sending the next EVENT_BAC_DONE
                    // into the EPASSPORT branch of EventCallback. ReadDocument_Click resets it to
                    // NOT_SELECTED for the next document. The name OpenEx was given is freed, since
                    // the failed open sends no more events.
                    puCurrentApp = RF.PASSPORT_APPLICATION.EPASSPORT;
                    Marshal.FreeHGlobal(puCurrentAppParam);
                    puCurrentAppParam = Marshal.StringToHGlobalAnsi(puCurrentApp.ToString());
                    RF.SelectApplication(false, theEventCallback, puCurrentAppParam, null, 0, puCurrentApp);
                }
            }
        }



        // UHF tab callback handlers
        /// <summary>
        /// Initialise UHF click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void buttonInitUHF_Click(object sender, System.EventArgs e)
        {
            // disable all buttons while running the initialisation
            EnableControls( false );

            // Initialise error handling and logging
            ErrorCode    aErrorCode = InitialiseErrorHandlerAndLogging();

            if (aErrorCode == ErrorCode.SUCCESS)
            {
                txtUHFOutput.Text += "Initialising UHF...\r\n";
                // UHF.Initialise runs only when logging and settings are in place, since it takes
                // puSettings.puUHFSettings.
                aErrorCode = UHF.Initialise(ref puSettings.puUHFSettings);
            }

            // Whatever the outcome, every control on both tabs is enabled again afterwards.
            if( aErrorCode != ErrorCode.SUCCESS )
            {
                MessageBox.Show( "Unable to initialise - ErrorCode [" + aErrorCode + "]" , "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop );
            }
            else
            {
                txtUHFOutput.Text += "Initialise success\r\n";
            }

            // set all buttons enabled
            EnableControls( true );
        }// end buttonInitUHF_Click


        /// <summary>
        /// Shutdown click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void buttonShutdownUHF_Click(object sender, System.EventArgs e)
        {
            // Only shutdown if the UHF has been initialised
            if (UHF.IsInitialised())
            {
                // Perform shutdown
                ErrorCode aErrorCode = UHF.Shutdown();

                if (aErrorCode != ErrorCode.SUCCESS)
                {
                    MessageBox.Show("Unable to shutdown - ErrorCode [" + aErrorCode + "]", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                else
                {
                    txtUHFOutput.Text += "Shutdown success\r\n";
                }
            }
        }//end buttonShutdownUHF_Click



        /// <summary>
        /// GetEPC click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void buttonGetEPC_Click(object sender, System.EventArgs e)
        {
            // Read data asynchronously
            ErrorCode aErrorCode = UHF.GetEPC(false, new DataDelegate(DataCallbackThreadHelper), IntPtr.Zero, SEQ_NO_UHF_GETEPC, null, theEventCallback);

            // SUCCESS means only that the command was queued; the tag data arrives later through
            // DataCallbackThreadHelper with SEQ_NO_UHF_GETEPC as its sequence number.
            if (aErrorCode != ErrorCode.SUCCESS)
            {
                MessageBox.Show("Unable to queue GetEPC command - ErrorCode [" + aErrorCode + "]", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            else
            {
                txtUHFOutput.Text += "GetEPC command queued\r\n";
            }
        }//end buttonGetEPC_Click



        /// <summary>
        /// DataCallback helper
        /// </summary>
        /// <param name="aParam">Not Used</param>
        /// <param name="aSequenceNum">Call back sequence number</param>                 
        /// <param name="aDataType">Result type (DataFormat)</param>                 
        /// <param name="aDataLen">Result length</param>                 
        /// <param name="aDataPtr">Result</param>                 
        void DataCallbackThreadHelper(IntPtr aParam, int aSequenceNum, DataFormat aDataType, int aDataLen, IntPtr aDataPtr)
        {
            // Same pattern: DataCallback runs once, on the UI thread.
            if (InvokeRequired)
            {
                this.Invoke(new DataDelegate(DataCallback), new object[] { aParam, aSequenceNum, aDataType, aDataLen, aDataPtr });
                return;
            }

            // call the callback
            DataCallback(aParam, aSequenceNum, aDataType, aDataLen, aDataPtr);
        }//end DataCallbackThreadHelper



        /// <summary>
        /// DataCallback
        /// </summary>
        /// <param name="aParam">Not Used</param>
        /// <param name="aSequenceNum">Call back sequence number</param>                 
        /// <param name="aDataType">Result type (DataFormat)</param>                 
        /// <param name="aDataLen">Result length</param>                 
        /// <param name="aDataPtr">Result</param>              
        void DataCallback(IntPtr aParam, int aSequenceNum, DataFormat aDataType, int aDataLen, IntPtr aDataPtr)
        {
            lock (dataCallbackLock)
            {
                switch (aSequenceNum)
                {
                    case SEQ_NO_UHF_GETEPC:
                    case SEQ_NO_UHF_GETTID:
                    case SEQ_NO_UHF_GETMEM:
                    case SEQ_NO_UHF_GETTAGSINFIELD:
                    case SEQ_NO_UHF_GETTAGMEMFROMMAP:
                        {
                            // The tag bytes are shown as hex in the UHF output box.
                            if ((aDataPtr != IntPtr.Zero) && (aDataLen > 0))
                            {
                                byte[] pDataList = new byte[aDataLen];
                                Marshal.Copy(aDataPtr, pDataList, 0, aDataLen);
                                txtUHFOutput.Text += ConvertBufferToHex(pDataList) + "\r\n";
                            }
                            break;
                        }

                    case (int)CommandType.OP_DECODE_DATA_GROUP_DG1:
                        {
                            // The DG1 result is ASCII MRZ text appended to the UHF output box; a
                            // null pointer or zero length adds nothing.
                            if ((aDataPtr != IntPtr.Zero))
                            {
                                if (aDataLen > 0)
                                {
                                    // Allocate buffer space for the ascii text output
                                    byte[] pDataList = new byte[aDataLen];

                                    // Marshal the results back into our arrays
                                    Marshal.Copy(aDataPtr, pDataList, 0, aDataLen);
                                    txtUHFOutput.Text += "DG1 MRZ: " + Encoding.ASCII.GetString(pDataList) + "\r\n";
                                }
                            }
                            break;
                        }

                    case (int)CommandType.OP_DECODE_DATA_GROUP_DG2:
                    case (int)CommandType.OP_DECODE_DATA_GROUP_EF_DG6:
                        {
                            if ((aDataPtr != IntPtr.Zero) && (aDataLen > 0))
                            {
                                // aImage stays null if both decodes fail, and the photo box is
                                // then cleared.
                                Image aImage = null;
                                // allocate memory in managed buffer
                                byte[] managedBuffer = new byte[aDataLen];

                                // marshall unmanaged memory to managed buffer
                                Marshal.Copy(aDataPtr, managedBuffer, 0, aDataLen);

                                // convert to image
                                try
                                {
                                    // try convert as-is; the stream is not disposed, since GDI+
                                    // reads the image from it for as long as the image lives
                                    Stream istream = new MemoryStream();
                                    istream.Write(managedBuffer, 0, managedBuffer.Length);
                                    istream.Seek(0, SeekOrigin.Begin);
                                    // Image.FromStream throws when the bytes are not in a
                                    // format GDI+ reads (Mono's Bitmap(Stream) does not), which
                                    // sends control to the JPEG 2000 conversion below.
                                    aImage = Image.FromStream(istream);
                                }
                                catch (Exception )
                                {
                                    // photo could be JPEG 2000 - convert it to a format the Bitmap class can read
                                    byte[] jpgStream = null;
                                    Imaging.ConvertFormat(ImageFormats.Jpeg, managedBuffer, out jpgStream);

                                    // If the conversion yields nothing, aImage stays null.
                                    if (jpgStream != null)
                                    {      
                                        try
                                        {
                                            // Left open for the bitmap's lifetime, as above.
                                            Stream istream = new MemoryStream();
                                            istream.Write(jpgStream, 0, jpgStream.Length);
                                            istream.Seek(0, SeekOrigin.Begin);
                                            aImage = new Bitmap(istream);
                                        }
                                        catch (Exception aException)
                                        {
                                            MessageBox.Show( aException.ToString() );
                                        }
                                    }
                                }

                                // update photo image on form
                                RFPhotoImage.Image = aImage;
                            }
                            break;
                        }

                    case (int)CommandType.OP_DECODE_DATA_GROUP_EF_DG1:
                            {
                                if (aDataPtr != IntPtr.Zero)
                                {
                                    if (aDataLen > 0)
                                    {
                                        EDLDataGroup1Data aText = (EDLDataGroup1Data)Marshal.PtrToStructure(aDataPtr, typeof(EDLDataGroup1Data));
                                    }
                                }
                                break;
                        }
                        

                    case (int)CommandType.OP_READ_EF_DG1:
                    case (int)CommandType.OP_READ_EF_DG2:
                    case (int)CommandType.OP_READ_EF_DG3:
                    case (int)CommandType.OP_READ_EF_DG4:
                    case (int)CommandType.OP_READ_EF_DG5:
                    case (int)CommandType.OP_READ_EF_DG6:
                    case (int)CommandType.OP_READ_EF_DG7:
                    case (int)CommandType.OP_READ_EF_DG8:
                    case (int)CommandType.OP_READ_EF_DG9:
                    case (int)CommandType.OP_READ_EF_DG10:
                    case (int)CommandType.OP_READ_EF_DG11:
                    case (int)CommandType.OP_READ_EF_DG12:
                    case (int)CommandType.OP_READ_EF_DG13:
                    case (int)CommandType.OP_READ_EF_DG14:
                        { 
                            if (aDataPtr != IntPtr.Zero)
                            {
                                if (aDataLen > 0)
                                {
                                    // Allocate buffer space for the text output
                                    byte[] pDataList = new byte[aDataLen];

                                    // Marshal the results back into our arrays
                                    Marshal.Copy(aDataPtr, pDataList, 0, aDataLen);
                                }
                            }
                            break;
                        }

                }// switch
            }//lock
        }//end DataCallback



        void EventCallbackThreadHelper(IntPtr aParam, EventCode aEventType)
        {
            // Same pattern: EventCallback runs once, on the UI thread.
            if (InvokeRequired)
            {
                this.Invoke(new EventDelegate(EventCallback), new object[] { aParam, aEventType });
                return;
            }
            // call the callback
            EventCallback(aParam, aEventType);
        }//end EventCallbackThreadHelper


        void EventCallback(IntPtr aParam, EventCode aEventType)
        {
            lock (eventCallbackLock)
            {
                string aAppSelected = string.Empty;
                // aParam is the ANSI application name allocated when OpenEx or SelectApplication
                // was called; IntPtr.Zero leaves aAppSelected empty, which is handled the same as
                // NOT_SELECTED.
                if (aParam != IntPtr.Zero)
                {
                    aAppSelected = Marshal.PtrToStringAnsi(aParam);
                }

                // If default application, decode Data Groups
                if (String.IsNullOrEmpty(aAppSelected) ||
                    aAppSelected.Equals(RF.PASSPORT_APPLICATION.NOT_SELECTED.ToString()))
                {
                    // Both branches act only on EVENT_BAC_DONE; every other event is ignored. The
                    // sequence numbers passed are CommandType values so that DataCallback can
                    // route each result through its switch.
                    if (aEventType == EventCode.EVENT_BAC_DONE)
                    {
                        RF.DecodeDataGroup(false, RF.RFItem.DG1, theDataCallback, IntPtr.Zero, (int)CommandType.OP_DECODE_DATA_GROUP_DG1, null);
                        RF.DecodeDataGroup(false, RF.RFItem.DG2, theDataCallback, IntPtr.Zero, (int)CommandType.OP_DECODE_DATA_GROUP_DG2, null);
                        RF.GetBacStatus(false, theDataCallback, IntPtr.Zero, (int)CommandType.OP_CHECK_BAC_STATUS, null);
                        RF.GetSacStatus(false, theDataCallback, IntPtr.Zero, (int)CommandType.OP_CHECK_SAC_STATUS, null);
                        RF.CheckPassiveAuthentication(false, theDataCallback, IntPtr.Zero, (int)CommandType.OP_CHECK_PACE_STATUS, null);
                    }
                }

                // If EPASSPORT selected, read the files, decode the data and the photo
                if (aAppSelected.Equals(RF.PASSPORT_APPLICATION.EPASSPORT.ToString()))
                {
                    if (aEventType == EventCode.EVENT_BAC_DONE)
                    {
                        // Files DG1 to DG14 are read, then EF_DG1 and EF_DG6 are decoded; the
                        // EF_DG6 result is shown as the photo through the same DataCallback case
                        // as DG2.
                        RF.GetFile(false, RF.RFItem.EF_DG1, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG1, null);
                        RF.GetFile(false, RF.RFItem.EF_DG2, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG2, null);
                        RF.GetFile(false, RF.RFItem.EF_DG3, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG3, null);
                        RF.GetFile(false, RF.RFItem.EF_DG4, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG4, null);
                        RF.GetFile(false, RF.RFItem.EF_DG5, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG5, null);
                        RF.GetFile(false, RF.RFItem.EF_DG6, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG6, null);
                        RF.GetFile(false, RF.RFItem.EF_DG7, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG7, null);
                        RF.GetFile(false, RF.RFItem.EF_DG8, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG8, null);
                        RF.GetFile(false, RF.RFItem.EF_DG9, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG9, null);
                        RF.GetFile(false, RF.RFItem.EF_DG10, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG10, null);
                        RF.GetFile(false, RF.RFItem.EF_DG11, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG11, null);
                        RF.GetFile(false, RF.RFItem.EF_DG12, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG12, null);
                        RF.GetFile(false, RF.RFItem.EF_DG13, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG13, null);
                        RF.GetFile(false, RF.RFItem.EF_DG14, theDataCallback, IntPtr.Zero, (int)CommandType.OP_READ_EF_DG14, null);
                        RF.DecodeDataGroup(false, RF.RFItem.EF_DG1, theDataCallback, IntPtr.Zero, (int)CommandType.OP_DECODE_DATA_GROUP_EF_DG1, null);
                        RF.DecodeDataGroup(false, RF.RFItem.EF_DG6, theDataCallback, IntPtr.Zero, (int)CommandType.OP_DECODE_DATA_GROUP_EF_DG6, null);
                        RF.GetBacStatus(false, theDataCallback, IntPtr.Zero, (int)CommandType.OP_CHECK_BAC_STATUS, null);
                        RF.GetSacStatus(false, theDataCallback, IntPtr.Zero, (int)CommandType.OP_CHECK_SAC_STATUS, null);
                        RF.CheckPassiveAuthentication(false, theDataCallback, IntPtr.Zero, (int)CommandType.OP_CHECK_PACE_STATUS, null);
                    }
                }
            }
        }//end EventCallback




        /// <summary>
        /// Convert a byte buffer to ASCII Hex (i.e. "12" to "31 32")
        /// </summary>
        /// <param name="aBuffer">Source buffer</param>        
        /// <returns>Formatted as ASCII hexxed string</returns>
        string ConvertBufferToHex(byte[] aBuffer)
        {
            // Each byte becomes two uppercase hex digits: nibbles 0 to 9 add 48 ('0'), 10 to 15
            // add 55 ('A' is 65). {0x31, 0x32} gives "31 32", {0xAF} gives "AF", an empty buffer
            // gives "", and a null buffer throws.
            int aBufferLength = aBuffer.GetLength(0);
            string aResult = "";

            byte[] aHexedChar = new byte[2];

            // format bytes as ascii hex
            for (int i = 0; i < aBufferLength; i++)
            {
                // calc hex value as pair of bytes
                aHexedChar[0] = (byte)(aBuffer[i] >> 4);
                aHexedChar[1] = (byte)(aBuffer[i] & 0x0F);

                // convert to hex numbers to ascii
                if (aHexedChar[0] > 9)
                {
                    aHexedChar[0] += 55;
                }
                else
                {
                    aHexedChar[0] += 48;
                }

                if (aHexedChar[1] > 9)
                {
                    aHexedChar[1] += 55;
                }
                else
                {
                    aHexedChar[1] += 48;
                }

                // format with a space seperator
                if (aResult.Length > 0)
                {
                    // The space goes only between pairs, never leading or trailing.
                    aResult += " ";
                }

                // store converted byte
                aResult += Encoding.ASCII.GetString(aHexedChar, 0, 2);
            }
            return aResult;
        }//end ConvertBufferToHex



        /// <summary>
        /// GetTagID click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void buttonGetTID_Click(object sender, System.EventArgs e)
        {
            byte[] args = null;
           
            ErrorCode aErrorCode = UHF.GetTagID(false, new DataDelegate(DataCallbackThreadHelper), IntPtr.Zero, SEQ_NO_UHF_GETTID, null, theEventCallback, args);

            if (aErrorCode != ErrorCode.SUCCESS)
            {
                MessageBox.Show("Unable to queue GetTID command - ErrorCode [" + aErrorCode + "]", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            else
            {
                txtUHFOutput.Text += "GetTID command queued\r\n";
            }
        }//end buttonGetTID_Click



        void buttonGetMemoryBank_Click(object sender, System.EventArgs e)
        {
            byte[] args = null;
            
            // SelectedIndex follows the combo order Reserved, EPC, TID, User (0 to 3); with
            // nothing selected it is -1 and that value is cast as it is. Offset and length are the
            // NumericUpDown values cast to uint.
            ErrorCode aErrorCode = UHF.GetMemoryBankData(false, (UHF.MemoryBank)comboUHFMemoryBank.SelectedIndex, (uint)numudUHFOffset.Value, (uint)numudUHFLength.Value, new DataDelegate(DataCallbackThreadHelper), IntPtr.Zero, SEQ_NO_UHF_GETMEM, null, theEventCallback, args);

            if (aErrorCode != ErrorCode.SUCCESS)
            {
                MessageBox.Show("Unable to queue GetMemoryBankData command - ErrorCode [" + aErrorCode + "]", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            else
            {
                txtUHFOutput.Text += "GetMemoryBank command queued\r\n";
            }
        }//end buttonGetMemoryBank_Click



        void buttonGetTagsInField_Click(object sender, System.EventArgs e)
        {
            ErrorCode aErrorCode = UHF.GetTagsInField(false, new DataDelegate(DataCallbackThreadHelper), IntPtr.Zero, SEQ_NO_UHF_GETTAGSINFIELD, null, theEventCallback);

            if (aErrorCode != ErrorCode.SUCCESS)
            {
                MessageBox.Show("Unable to queue GetTagsInField command - ErrorCode [" + aErrorCode + "]", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            else
            {
                txtUHFOutput.Text += "GetTagsInField command queued\r\n";
            }
        }//end buttonGetTagsInField_Click



        void buttonGetMemoryFromMap_Click(object sender, System.EventArgs e)
        {
            byte[] tagsInField = null;
            ErrorCode aErrorCode = UHF.GetTagMemoryFromMap(false, tagsInField, new DataDelegate(DataCallbackThreadHelper), IntPtr.Zero, SEQ_NO_UHF_GETTAGMEMFROMMAP, null, theEventCallback);

            if (aErrorCode != ErrorCode.SUCCESS)
            {
                MessageBox.Show("Unable to queue GetTagMemoryFromMap command - ErrorCode [" + aErrorCode + "]", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            else
            {
                txtUHFOutput.Text += "GetTagMemoryFromMap command queued\r\n";
            }
        }//end buttonGetMemoryFromMap_Click

        private void buttonEjectDocument_Click(object sender, EventArgs e)
        {
            // Fully qualified because Reader is aliased to TORRADOR.Readers.Modules.Reader in this
            // file.
            TORRADOR.Readers.FullPage.Reader.EjectDocument();
        }
    }
}
