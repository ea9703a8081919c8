using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Timers;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using TORRADOR.Readers;
using TORRADOR.Readers.FullPage;
using ReaderExpoCore.Source.Utils;
using ReaderExpoCore.Source.FloatingPanel;
using ReaderExpoCore.Source.Interface;
using ErrorEventArgs = ReaderExpoCore.Source.Utils.ErrorEventArgs;
using FullPageReader = TORRADOR.Readers.FullPage.Reader;
using FullPageReaderState = TORRADOR.Readers.FullPage.ReaderState;

namespace ReaderExpoCore.Source.Reader
{
    /// <summary>
    /// Wraps the reader SDK for the application. Reader callbacks are marshalled onto the thread
    /// that created prThreadHelper, settings changes are queued until a commit, and once
    /// Deinitialise has run every callback and state request is ignored.
    /// </summary>
    public sealed class ReaderManager
    {
        private bool prIsDestructing;
        private bool prHasSeriousError;
        private ReaderState prLastReaderState;
        /// <summary>
        /// Restored on power resume. It starts as eRsEnabled, so a resume with no suspend recorded
        /// first enables the reader.
        /// </summary>
        private FullPageReaderState prPreviousState = FullPageReaderState.eRsEnabled;
        /// <summary>
        /// A hidden control created on the constructing thread. Its Invoke is the only route by
        /// which SDK callbacks reach that thread.
        /// </summary>
        private Control prThreadHelper;
        /// <summary>
        /// Edits are applied in FIFO order to a single settings copy, so a later callback can
        /// overwrite a field an earlier one set.
        /// </summary>
        private Queue<SettingsChangeCallback> prSettingsChangeQueue;
        /// <summary>
        /// Filled on device reset by StoreSettings. Nothing shown here reads it back.
        /// </summary>
        private ReaderSettings prSavedSettings;
        /// <summary>
        /// Stays true until the first state-change event after Shutdown reports a usable state.
        /// This ensures prInitCallback fires only once per Initialise.
        /// </summary>
        private bool prInitialising;
        private InitCallback prInitCallback;
        private SaveImages prSaveImages;
        private string prSaveImagesPath;
        /// <summary>
        /// Called when the settings have been committed and before the Settings Changed Event is fired
        /// </summary>
        public Action<ReaderSettings> OnSettingsCommitted { get; set; }

        #region Initialisation Methods

        /// <summary>
        /// Initialiser for reader related variables
        /// </summary>
        public ReaderManager(InitCallback aInitCallback)
        {
            prSettingsChangeQueue = new Queue<SettingsChangeCallback>();
            prInitCallback = aInitCallback;
            // Subscribe before the first status is sent, so that any serious error raised during
            // start-up still sets prHasSeriousError.
            ErrorManager.Instance.ErrorEvent += ErrorEventHandler;

            prHasSeriousError = false;
            // The core may not exist yet. SendReaderStatus swallows CoreNotInitialisedException
            // for Shutdown, so this call cannot raise a warning.
            SendReaderStatus(ReaderState.Shutdown);

            prIsDestructing = false;

            // CreateControl forces the window handle to exist now. Without a handle,
            // InvokeRequired reports false and callbacks would run on the SDK's thread.
            prThreadHelper = new Control();
            prThreadHelper.CreateControl();

            Initialise();
        }

        /// <summary>
        /// Destructor for the class
        /// </summary>
        ~ReaderManager()
        {
            // The finalizer runs on the finalizer thread. Deinitialise is guarded by
            // prIsDestructing, so an earlier explicit call makes this a no-op.
            Deinitialise();
        }
        /// <summary>
        /// Initialise the Reader as a timed event.
        /// This timed event mostly delays the initialise call to give the interface a chance to register for messages 
        /// before the reader event and settings callback are made
        /// </summary>
        public void Initialise()
        {
            // Set before the timer starts, so the first usable state event, even one arriving
            // before DoInitialise returns, triggers prInitCallback.
            prInitialising = true;
            // Runs once, 1000 ms from now, on a thread-pool thread rather than the UI thread. That
            // is why SDK callbacks need prThreadHelper.
            System.Timers.Timer initTimer = new System.Timers.Timer(1000) { AutoReset = false };
            initTimer.Elapsed += new ElapsedEventHandler(DoInitialise);
            initTimer.Enabled = true;
        }

        /// <summary>
        /// Initialise the Reader
        /// </summary>
        /// <param name="aSender">Ignored</param>
        /// <param name="aEventArgs">Ignored</param>
        private void DoInitialise(object aSender, ElapsedEventArgs aEventArgs)
        {
            try
            {
                SendReaderStatus(ReaderState.Initialising);

                // Registered on every initialisation and removed by Deinitialise; removing it first
                // keeps a second Initialise from adding a second handler.
                SystemEvents.PowerModeChanged -= OnPowerModeChanged;
                SystemEvents.PowerModeChanged += OnPowerModeChanged;

                // Puts the reader into the asleep state before Initialise, so reading does not
                // start until a state is requested.
                FullPageReader.SetState(FullPageReaderState.eRsAsleep, true);

                ErrorCode errorCode = FullPageReader.Initialise(DataCallbackThreadHelper,
                                                        EventCallbackThreadHelper,
                                                        ErrorCallbackThreadHelper,
                                                        CertificateCallbackThreadHelper,
                                                        true,
                                                        false);

                if (errorCode != ErrorCode.eRErrorNone)
                {
                    ErrorManager.Instance.FireReaderError(errorCode, errorCode.ToString());
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.FireError(MessageLevel.SeriousError, ex.Message, ex);
            }
        }

        /// <summary>
        /// Deinitialise the Reader
        /// </summary>
        public void Deinitialise()
        {
            // Runs only once. After it, prIsDestructing makes every callback, queue and state call
            // return early.
            if (!prIsDestructing)
            {
                FullPageReader.Shutdown();
                ErrorManager.Instance.ErrorEvent -= ErrorEventHandler;
                SystemEvents.PowerModeChanged -= OnPowerModeChanged;
                prIsDestructing = true;
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Public helper method to perform the demo MRZ corrections
        /// </summary>
        /// <param name="aMrzLine1">The first line of MRZ</param>
        /// <param name="aMrzLine2">The second line of MRZ</param>
        /// <param name="aMrzLine3">The third line of MRZ</param>
        /// <param name="aLineCount">Line count of the MRZ document type</param>
        public void MrzCorrection(ref string aMrzLine1, ref string aMrzLine2, ref string aMrzLine3, int aLineCount)
        {
            MRZ corrected = CoreManager.Instance.InterfaceCallback(new InterfaceEventArgs(TaskType.MRZCorrection, new MRZ(aMrzLine1, aMrzLine2, aMrzLine3, aLineCount))) as MRZ;
            if (corrected != null)
            {
                aMrzLine1 = corrected.Line1;
                aMrzLine2 = corrected.Line2;
                aMrzLine3 = corrected.Line3;
            }
        }

        /// <summary>
        /// Disable all plugins in the Reader
        /// </summary>
        public void DisableAllPlugins()
        {
            // GetPluginName is called with increasing indices until it yields an empty name. For
            // example, with plugins A and B, indices 0 and 1 disable them and index 2 ends the
            // loop.
            int count = 0;
            string pluginName = "";
            bool callingLoop = true;
            while (callingLoop)
            {
                // This relies on the SDK writing "" when the index is out of range. If it left the
                // previous name in place, the loop would never end.
                FullPageReader.GetPluginName(ref pluginName, count);
                count++;
                if (pluginName == "")
                {
                    callingLoop = false;
                    continue;
                }
                FullPageReader.EnablePlugin(pluginName, false);
            }
        }

        /// <summary>
        /// Turns off automatic document detection. Call this method when you would like the reader to read a document.
        /// </summary>
        public void ForceRead()
        {
            // Requests the enabled state directly. The ReaderState-to-SDK mapping and the
            // serious-error gate in ChangeReaderState are skipped.
            FullPageReader.SetState(FullPageReaderState.eRsEnabled, true);
        }

        /// <summary>
        /// Enable the save image system
        /// </summary>
        /// <param name="aSaveImages"></param>
        public void EnableSaveImages(SaveImages aSaveImages)
        {
            prSaveImages = aSaveImages;
        }

        /// <summary>
        /// Set the save image location
        /// </summary>
        /// <param name="aPath"></param>
        public void SetSaveImageLocation(string aPath)
        {
            prSaveImagesPath = aPath;
        }

        /// <summary>
        /// Event handler for when an error is fired by the error manager
        /// </summary>
        /// <param name="errorEventArgs">The args for the error, including severity</param>
        public void ErrorEventHandler(ErrorEventArgs errorEventArgs)
        {
            if (errorEventArgs.MessageLevel == MessageLevel.SeriousError)
            {
                prHasSeriousError = true;
            }
        }

        /// <summary>
        /// A helper method to send the status of the reader to the interface
        /// </summary>
        /// <param name="pStatus">The current status of the reader</param>
        public void SendReaderStatus(ReaderState pStatus)
        {
            // Stored even when the interface call fails. EventCallback uses this value to detect
            // the first state change after Shutdown.
            prLastReaderState = pStatus;
            try
            {
                CoreManager.Instance.InterfaceCallback(new InterfaceEventArgs(TaskType.ReaderStatus, pStatus));
            }
            catch (CoreNotInitialisedException ex)
            {
                // Shutdown is sent from the constructor before the core may exist, so that one
                // case is not reported.
                if (pStatus != ReaderState.Shutdown)
                {
                    ErrorManager.Instance.FireError(MessageLevel.Warning, "Unable to set status because the core is not initialised", ex);
                }
            }
        }
        /// <summary>
        /// Change the current state of the reader
        /// </summary>
        /// <param name="pState">The state to set the reader to</param>
        public void ChangeReaderState(ReaderState pState)
        {
            // Once destructing, the request is dropped silently and no status is sent.
            if (prIsDestructing)
            {
                return;
            }

            // A serious error is never cleared by the code shown, so from then on every request
            // only re-reports Error.
            if (prHasSeriousError)
            {
                SendReaderStatus(ReaderState.Error);
                return;
            }

            FullPageReaderState readerState;
            if (pState == ReaderState.Enabled)
            {
                readerState = FullPageReaderState.eRsEnabled;
            }
            else if (pState == ReaderState.Disabled)
            {
                readerState = FullPageReaderState.eRsDisabled;
            }
            else if (pState == ReaderState.Asleep)
            {
                readerState = FullPageReaderState.eRsAsleep;
            }
            else if (pState == ReaderState.Suspended)
            {
                readerState = FullPageReaderState.eRsSuspended;
            }
            else
            {
                // Error, ReadingData, Shutdown and Initialising cannot be requested. They are only
                // reported.
                ErrorManager.Instance.FireError(MessageLevel.Warning, "Unable to change reader to requested state.", pState.ToString());
                return;

            }

            ErrorCode result = FullPageReader.SetState(readerState, true);
            if (result != ErrorCode.eRErrorNone)
            {
                ErrorManager.Instance.FireError(MessageLevel.MinorError, "An error has occured while trying to set the reader state.", result.ToString());
            }
        }

        /// <summary>
        /// Add a settings change request to a queue to be handled when CommitSettingsChanges is called.
        /// </summary>
        /// <param name="aCallback">The delegate method to call when the settings are being committed</param>
        public void EnqueueSettingsChangeRequest(SettingsChangeCallback aCallback)
        {
            if (prIsDestructing)
            {
                return;
            }
            // The callback runs later, inside CommitSettingChanges, not now.
            prSettingsChangeQueue.Enqueue(aCallback);
        }

        /// <summary>
        /// Handle saving the current settings
        /// </summary>
        public void SaveCurrentSettings()
        {
            if (prIsDestructing)
            {
                return;
            }

            FullPageReader.SaveSettings();
        }

        /// <summary>
        /// Apply all queued settings change requests to the reader
        /// </summary>
        /// <returns>Returns true if the settings were committed</returns>
        public bool CommitSettingChanges()
        {
            // Returns false, and leaves the queue untouched, when destructing or after a serious
            // error. Queued edits then stay pending for a later commit.
            bool returnValue = true;

            if (prIsDestructing || prHasSeriousError)
            {
                ErrorManager.Instance.FireError(MessageLevel.MinorError, "Could not commit setting changes to the reader.", null);
                returnValue = false;
            }
            else
            {
                ReaderSettings readerSettings;
                // The GetSettings error code is not checked, so the edits are applied to whatever
                // readerSettings holds.
                FullPageReader.GetSettings(out readerSettings);

                // The queue is drained before UpdateSettings. If the update fails, the edits are
                // lost and are not retried.
                while (prSettingsChangeQueue.Count > 0)
                {
                    prSettingsChangeQueue.Dequeue().Invoke(ref readerSettings);
                }

                returnValue = (FullPageReader.UpdateSettings(readerSettings) == ErrorCode.eRErrorNone);

                // Runs only after a successful update, before the interface learns of the change.
                if (returnValue && OnSettingsCommitted != null)
                {
                    OnSettingsCommitted(readerSettings);
                }
            }

            return returnValue;
        }
        #endregion
        #region Callbacks passed to the reader

        /// <summary>
        /// A generic callback given to the reader on initialisation to be used for sending data back to the application
        /// </summary>
        /// <param name="pDataType">Type of data that the buffer is, the structure of the data buffer is determined
        /// based on this type</param>
        /// <param name="pData">Pointer to the data buffer containing the specified datatype</param>
        public void DataCallbackThreadHelper(DataType pDataType, object pData)
        {
            // SDK threads are marshalled. Invoke blocks until DataCallback has run, and exceptions
            // are reported as minor errors instead of reaching the SDK.
            if (prThreadHelper.InvokeRequired)
            {
                try
                {
                    prThreadHelper.Invoke(new DataDelegate(DataCallback), pDataType, pData);
                }
                catch (Exception ex)
                {
                    ErrorManager.Instance.FireError(MessageLevel.MinorError, ex.Message, ex);
                }
            }
            else
            {
                DataCallback(pDataType, pData);
            }
        }
        /// <summary>
        /// Runs on the UI thread. Saving to disk happens before dispatch, so files exist before
        /// features process the data.
        /// </summary>
        public void DataCallback(DataType aDataType, Object aData)
        {
            if (prIsDestructing)
            {
                return;
            }

            HandleSaveImages(aDataType, aData);
            HandleSaveTextFiles(aDataType, aData);
            HandleSaveBinaryFiles(aDataType, aData);

            if (aDataType == DataType.DTProgress)
            {
                // Progress goes only to the interface, and UHF data is dropped here. Everything
                // else goes to FeatureManager.
                CoreManager.Instance.InterfaceCallback(new InterfaceEventArgs(TaskType.ReadProgress, aData));
            }
            else if (aDataType != DataType.DTUHF)
            {
                CoreManager.Instance.FeatureManager.ProcessData(new ReaderData(aDataType, aData));
            }
        }

        /// <summary>
        /// Unlike the data helper, exceptions from EventCallback propagate back through Invoke to
        /// the SDK thread.
        /// </summary>
        public void EventCallbackThreadHelper(EventCode pEventType)
        {
            if (prThreadHelper.InvokeRequired)
            {
                prThreadHelper.Invoke(new EventDelegate(EventCallback), pEventType);
            }
            else
            {
                EventCallback(pEventType);
            }
        }

        /// <summary>
        /// A generic callback given to the reader on initialisation to be used for sending events back to the application
        /// </summary>
        /// <param name="aEventType">Type of event</param>
        public void EventCallback(EventCode aEventType)
        {
            if (prIsDestructing)
            {
                return;
            }

            if (aEventType == EventCode.eDeviceReset)
            {
                // Settings are captured before ClearSettings replaces them.
                StoreSettings();
                ClearSettings();
            }
            else if (aEventType == EventCode.eReaderStarted)
            {
                // Each reader start disables every plugin. Callers must re-enable plugins
                // afterwards with EnablePlugins.
                DisableAllPlugins();
            }
            else if (aEventType == EventCode.eReaderStateChange)
            {
                FullPageReaderState readerState = FullPageReader.GetState();
                // prLastReaderState is still Initialising (sent by DoInitialise) or Shutdown here
                // because the switch below updates it afterwards. That order is what makes this a
                // first-transition check.
                if (prLastReaderState == ReaderState.Shutdown || prLastReaderState == ReaderState.Initialising)
                {
                    if((readerState == FullPageReaderState.eRsAsleep)    ||
                       (readerState == FullPageReaderState.eRsDisabled)  ||
                       (readerState == FullPageReaderState.eRsEnabled)   ||
                       (readerState == FullPageReaderState.eRsSuspended)   )
                    {
                        if (prInitialising)
                        {
                            // Called on the UI thread once per Initialise. The flag is cleared
                            // only after the call returns.
                            prInitCallback();
                            prInitialising = false;
                        }
                    }
                }
                switch (readerState)
                {
                    case FullPageReaderState.eRsNotInitialised:
                        {
                            SendReaderStatus(ReaderState.Shutdown);
                            break;
                        }
                    case FullPageReaderState.eRsEnabled:
                        {
                            SendReaderStatus(ReaderState.Enabled);
                            break;
                        }
                    case FullPageReaderState.eRsDisabled:
                        {
                            SendReaderStatus(ReaderState.Disabled);
                            break;
                        }
                    case FullPageReaderState.eRsAsleep:
                        {
                            SendReaderStatus(ReaderState.Asleep);
                            break;
                        }
                    case FullPageReaderState.eRsReading:
                        {
                            SendReaderStatus(ReaderState.ReadingData);
                            break;
                        }
                    case FullPageReaderState.eRsError:
                        {
                            SendReaderStatus(ReaderState.Error);
                            break;
                        }
                    case FullPageReaderState.eRsFatalError:
                        {
                            SendReaderStatus(ReaderState.Error);
                            break;
                        }
                    case FullPageReaderState.eRsShutdown:
                        {
                            SendReaderStatus(ReaderState.Shutdown);
                            break;
                        }
                    case FullPageReaderState.eRsSuspended:
                        {
                            SendReaderStatus(ReaderState.Suspended);

                            break;
                        }
                }
            }
            else if (aEventType == EventCode.eOnDocFound)
            {
                foreach (KeyValuePair<string, FloatingPanelManager> entry in CoreManager.Instance.PanelManager)
                {
                    entry.Value.OnDocFound();
                }
            }
            else if (aEventType == EventCode.eOnStartOfDocumentData)
            {
                CoreManager coreManager = CoreManager.Instance;
                foreach (KeyValuePair<string, FloatingPanelManager> entry in CoreManager.Instance.PanelManager)
                {
                    entry.Value.OnStartOfDocumentData();
                }
                if ((SaveImages)coreManager.GetConfig(ConfigSetting.SaveImages) == SaveImages.SaveAll)
                {
                    coreManager.SetConfig(ConfigSetting.LastSaveImagesIndex, (int)coreManager.GetConfig(ConfigSetting.LastSaveImagesIndex) + 1);
                }
            }
            else if (aEventType == EventCode.eOnEndOfDocumentData)
            {
                foreach (KeyValuePair<string, FloatingPanelManager> entry in CoreManager.Instance.PanelManager)
                {
                    entry.Value.OnEndOfDocumentData();
                }
            }
            else if (aEventType == EventCode.eOnStartOfSwipeData)
            {
                foreach (KeyValuePair<string, FloatingPanelManager> entry in CoreManager.Instance.PanelManager)
                {
                    entry.Value.OnStartOfSwipeData();
                }
            }
            else if (aEventType == EventCode.eOnEndOfSwipeData)
            {
                foreach (KeyValuePair<string, FloatingPanelManager> entry in CoreManager.Instance.PanelManager)
                {
                    entry.Value.OnEndOfSwipeData();
                }
            }
            else if (aEventType == EventCode.eOnUHFComplete)
            {
                foreach (KeyValuePair<string, FloatingPanelManager> entry in CoreManager.Instance.PanelManager)
                {
                    entry.Value.OnUHFComplete();
                }
            }
            else if (aEventType == EventCode.eOnHFComplete)
            {
                // HF completion calls OnUHFComplete, the same panel handler as UHF.
                foreach (KeyValuePair<string, FloatingPanelManager> entry in CoreManager.Instance.PanelManager)
                {
                    entry.Value.OnUHFComplete();
                }
            }
            // Every event, including ones not matched above, is forwarded to the interface.
            CoreManager.Instance.InterfaceCallback(new InterfaceEventArgs(TaskType.ReaderEvent, aEventType));
        }

        public void ErrorCallbackThreadHelper(ErrorCode aErrorCode, string aErrorMessage)
        {
            if (prThreadHelper.InvokeRequired)
            {
                prThreadHelper.Invoke(new ErrorDelegate(ErrorCallback), aErrorCode, aErrorMessage);
            }
            else
            {
                ErrorCallback(aErrorCode, aErrorMessage);
            }
        }

        /// <summary>
        /// A generic callback given to the reader on initialisation to be used for sending errors back to the application
        /// </summary>
        /// <param name="aErrorCode">The error code fo the error occured</param>
        /// <param name="aErrorMessage">The error message</param>
        public void ErrorCallback(ErrorCode aErrorCode, string aErrorMessage)
        {
            if (prIsDestructing)
            {
                return;
            }

            // NoDeviceError change error message if reader is not plugged in
            if (aErrorCode == ErrorCode.eRErrorNoDevice)
            {
                // The SDK's message is replaced for the no-device case only.
                aErrorMessage = "No Reader was detected, if one is attached to your system, please check it has been powered on.";
            }
            ErrorManager.Instance.FireReaderError(aErrorCode, aErrorMessage);
        }

        /// <summary>
        /// A generic callback given to the reader on initialisation to be used for supplying 
        /// external certificates back to the application.
        /// </summary>
        /// <param name="aCertIdentifier">Bytes of certificates array or NULL</param>
        /// <param name="aCertType">Type of certificate buffer or cert data</param>
        /// <param name="aCertBuffer">The output buffer with certificate data</param>
        public bool CertificateCallbackThreadHelper(byte[] aCertIdentifier, CertType aCertType, out byte[] aCertBuffer)
        {
            // Invoke cannot pass an out parameter. The args array is passed by reference, and the
            // callee's assignment to it is read back from args[2].
            if (prThreadHelper.InvokeRequired)
            {
                aCertBuffer = null;
                Object[] args = new Object[] { aCertIdentifier, aCertType, aCertBuffer };
                bool certCheck = (bool)prThreadHelper.Invoke(new CertificateDelegate(CertificateCallback), args);
                aCertBuffer = (byte[])args[2];
                return certCheck;
            }
            else
            {
                return CertificateCallback(aCertIdentifier, aCertType, out aCertBuffer);
            }
        }

        /// <summary>
        /// Shows a modal file dialog, so it must run on the UI thread. It returns true only when a
        /// file was chosen and read, with the bytes in aCertBuffer.
        /// </summary>
        public bool CertificateCallback(byte[] aCertIdentifier, CertType aCertType, out byte[] aCertBuffer)
        {
            //Return value
            bool returnValue = false;

            //Prompt the user, step 1: Create the dialog
            OpenFileDialog fileDialog = new OpenFileDialog();

            //Prompt the user, step 2: Configure the dialog
            aCertBuffer = null;
            fileDialog.Title = "Open external certificate: " + aCertType.ToString();
            fileDialog.InitialDirectory = @"c:\certs\";
            fileDialog.Filter =
            "Certs and keys|*.cer;*.der;*.cvcert;*.pkcs8;*.bin|All files (*.*)|*.*";
            fileDialog.FilterIndex = 1;
            // The process working directory is restored after the dialog closes.
            fileDialog.RestoreDirectory = true;

            //Prompt the user, step 3: Show and get result
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Stream fileStream = null;
                    if ((fileStream = fileDialog.OpenFile()) != null)
                    {
                        aCertBuffer = new byte[fileStream.Length];
                        // A single Read call is trusted to fill the whole buffer of stream length.
                        fileStream.Read(aCertBuffer, 0, aCertBuffer.Length);
                        fileStream.Close();
                        returnValue = true;
                    }
                }
                catch (Exception exception)
                {
                    // Read failures are shown to the user, and the result is false with a null
                    // buffer.
                    MessageBox.Show("Error: Could not read file from disk. Original error: " + exception.Message);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Enable a plugin by name
        /// </summary>
        /// <param name="aPluginList">A List of plugins to enable</param>
        public void EnablePlugins(List<string> aPluginList)
        {
            foreach (string plugin in aPluginList)
            {
                FullPageReader.EnablePlugin(plugin, true);
            }
        }

        /// <summary>
        /// Gets a list of all of the known plugins to the core
        /// </summary>
        /// <returns>A List of all plugins known to the core</returns>
        public List<string> GetPluginList()
        {
            List<String> returnVector = new List<String>();
            int index = 0;
            string pluginName = "";
            FullPageReader.GetPluginName(ref pluginName, index);
            // Uses the same enumeration contract as DisableAllPlugins, where an empty name marks
            // the end.
            while (pluginName.Length > 0)
            {
                index++;
                returnVector.Add(pluginName);
                FullPageReader.GetPluginName(ref pluginName, index);
            }

            return returnVector;
        }
        
        /// <summary>
        /// Reset the reader abstraction layer
        /// </summary>
        public void ResetReader()
        {
            FullPageReader.Reset();
        }

        /// <summary>
        /// Enables or disable debug log writing in the Reader and reader management code
        /// </summary>
        /// <param name="aEnabled">The state of the logging in the Reader</param>
        public void SetLoggingEnabled(bool aEnabled)
        {
            // The log file sits in the application save area. The two numeric arguments are passed
            // to the SDK unchanged.
            FullPageReader.EnableLogging(aEnabled, 0x5, -1, Path.Combine(Utilities.GetSaveAreaLocation(), "ReaderExpo-SDK.log"));
            LogManager.Instance.SetEnabled(aEnabled);
        }

        /// <summary>
        /// Tell the reader abstraction layer to save the reader settings
        /// </summary>
        public void SaveReaderSettings()
        {
            FullPageReader.SaveSettings();
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Clear all settings from the reader
        /// </summary>
        private void ClearSettings()
        {
            // Skipped after a serious error, as is a failed GetSettings. In both cases the reader
            // keeps its current settings.
            if (prHasSeriousError)
            {
                return;
            }
            ReaderSettings readerSettings;
            if (FullPageReader.GetSettings(out readerSettings) != ErrorCode.eRErrorNone)
            {
                return;
            }
            // These values overwrite the data-to-send settings after a device reset, with progress
            // kept on and image output off.
            readerSettings.puDataToSend.send = 0x4000;
            readerSettings.puDataToSend.special = 0;
            readerSettings.puDataToSend.progress = 1;
            readerSettings.puDataToSend.sendRear = 0;
            readerSettings.puDataToSend.imageFormat = ImageFormats.eIfNone;
            FullPageReader.UpdateSettings(readerSettings);
        }

        /// <summary>
        /// Stores off the state of the settings
        /// </summary>
        private void StoreSettings()
        {
            if (prHasSeriousError)
            {
                return;
            }

            ErrorCode errorCode = FullPageReader.GetSettings(out prSavedSettings);
            if (errorCode != ErrorCode.eRErrorNone)
            {
                ErrorManager.Instance.FireReaderError(errorCode, "Error while retrieving settings");
            }

        }
        /// <summary>
        /// Handles saving of binary image data to file, also updates the save image to be converted and displayed
        /// </summary>
        /// <param name="aDataType">The datatype, which is used to determine the filename and extension</param>
        /// <param name="aData">The data to save</param>
        private void HandleSaveBinaryFiles(DataType aDataType, object aData)
        {
            string fileName = "";
            byte[] rawData = null;
            // With saving off, no type is examined.
            bool shouldSave = prSaveImages != SaveImages.SaveNone;

            if (shouldSave)
            {
                switch (aDataType)
                {
                    case DataType.DT2DStreamDataComplete1:
                        {
                            // A payload that is not a byte array becomes null here.
                            rawData = aData as byte[];
                            fileName = "SCDG1";
                            break;
                        }
                    case DataType.DT2DStreamDataComplete2:
                        {
                            rawData = aData as byte[];
                            fileName = "SCDG2";
                            break;
                        }
                    default:
                        {
                            shouldSave = false;
                            break;
                        }
                }
            }

            if (shouldSave)
            {
                if (prSaveImages == SaveImages.SaveLast)
                {
                    SaveLastBinary(fileName, rawData);
                }
                else
                {
                    SaveIterativeBinary(fileName, rawData);
                }
            }
        }

        /// <summary>
        /// Handles saving of text files to file system, also updates the save image to be converted and displayed
        /// </summary>
        /// <param name="aDataType">The datatype, which is used to determine the filename and extension</param>
        /// <param name="aData">The data to save</param>
        private void HandleSaveTextFiles(DataType aDataType, object aData)
        {
            string fileName = "";
            string textData = "";
            // Only the unformatted code line is written as text.
            bool shouldSave = prSaveImages != SaveImages.SaveNone;

            if (shouldSave)
            {
                if (aDataType == DataType.DTCodeLineUnformatted)
                {
                    fileName = "CODELINE";
                    textData = aData as string;
                }
                else
                {
                    shouldSave = false;
                }

            }

            if (shouldSave)
            {
                if (prSaveImages == SaveImages.SaveLast)
                {
                    SaveLastText(fileName, textData);
                }
                else
                {
                    SaveIterativeText(fileName, textData);
                }
            }
        }

        /// <summary>
        /// Handles saving of images to file, also updates the save image to be converted and displayed
        /// </summary>
        /// <param name="aDataType">The datatype, which is used to determine the filename and extension</param>
        /// <param name="aData">The image data to save</param>
        private void HandleSaveImages(DataType aDataType, object aData)
        {
            string fileName = "";
            bool shouldSave = (prSaveImages != SaveImages.SaveNone);
            // Null payloads are never saved as images.
            shouldSave &= aData != null;
            if (shouldSave)
            {
                switch (aDataType)
                {
                    case DataType.DTIR:
                        {
                            fileName = "IMAGEIR";
                            break;
                        }
                    case DataType.DTRearIR:
                        {
                            fileName = "IMAGEIRREAR";
                            break;
                        }
                    case DataType.DTVis:
                        {
                            fileName = "IMAGEVIS";
                            break;
                        }
                    case DataType.DTRearVis:
                        {
                            fileName = "IMAGEVISREAR";
                            break;
                        }
                    case DataType.DTDiffuseVis1:
                        {
                            fileName = "IMAGEVIS_OVD1";
                            break;
                        }
                    case DataType.DTDiffuseVis2:
                        {
                            fileName = "IMAGEVIS_OVD2";
                            break;
                        }
                    case DataType.DTPhoto:
                        {
                            fileName = "IMAGEPHOTO";
                            break;
                        }
                    case DataType.DTUV:
                        {
                            fileName = "IMAGEUV";
                            break;
                        }
                    case DataType.DTRearUV:
                        {
                            fileName = "IMAGEUVREAR";
                            break;
                        }
                    case DataType.DTCoaxVis:
                        {
                            fileName = "IMAGECOAXVIS";
                            break;
                        }
                    case DataType.DTCoaxIR:
                        {
                            fileName = "IMAGECOAXIR";
                            break;
                        }
                    case DataType.DTBarCodeIR:
                        {
                            fileName = "IMAGEBARCODE";
                            break;
                        }
                    case DataType.DTRearBarCodeIR:
                        {
                            fileName = "IMAGEBARCODEREAR";
                            break;
                        }
                    // This payload arrives as bytes, not a Bitmap, and is converted before saving.
                    case DataType.DT2DStreamPhoto:
                        {
                            fileName = "SCDG2_PHOTO";
                            break;
                        }
                    default:
                        {
                            shouldSave = false;
                            break;
                        }
                }
            }

            if (shouldSave)
            {
                if (prSaveImages == SaveImages.SaveLast)
                {
                    if (aDataType == DataType.DT2DStreamPhoto)
                    {
                        // The bitmap converted from the photo stream is only saved, then disposed.
                        using (Bitmap photo = Utilities.ConvertBitmap(aData as byte[]))
                        {
                            SaveLastImage(fileName, photo);
                        }
                    }
                    else
                    {
                        SaveLastImage(fileName, aData as Bitmap);
                    }
                }
                else
                {
                    if (aDataType == DataType.DT2DStreamPhoto)
                    {
                        using (Bitmap photo = Utilities.ConvertBitmap(aData as byte[]))
                        {
                            SaveIterativeImage(fileName, photo);
                        }
                    }
                    else
                    {
                        SaveIterativeImage(fileName, aData as Bitmap);
                    }
                }
            }
        }

        /// <summary>
        /// Save a binary file to file system, this version overwrites the last file each time
        /// </summary>
        /// <param name="aFileName">The filename to save</param>
        /// <param name="aData">The binary data to save</param>
        private void SaveLastBinary(object aFileName, byte[] aData)
        {
            string path = "";
            // For example, "SCDG1" is saved as SCDG1.BIN and overwritten on each read.
            string file = string.Format("{0}.BIN", aFileName);
            try
            {
                path = Path.Combine(prSaveImagesPath, file);
            }
            catch (ArgumentException ex)
            {
                ErrorManager.Instance.FireError(MessageLevel.Warning, "Failed when seting path to save last text file", ex);
                return;
            }

            // Creates the folder on demand. IO exceptions from here on are not caught and reach
            // DataCallback.
            if (!Directory.Exists(prSaveImagesPath))
            {
                Directory.CreateDirectory(prSaveImagesPath);
            }

            using (var bw = new BinaryWriter(File.Open(path, FileMode.Create)))
            {
                bw.Write(aData, 0, aData.Length);
            }
        }

        /// <summary>
        /// Save a binary file to file system, this version generates a numbered binary file each time
        /// </summary>
        /// <param name="aFileName">The filename to save</param>
        /// <param name="aData">The binary data to save</param>
        private void SaveIterativeBinary(object aFileName, byte[] aData)
        {
            int iterationIndex = (int)CoreManager.Instance.GetConfig(ConfigSetting.LastSaveImagesIndex);

            // The index is padded to three digits. For example, index 7 gives 007-SCDG1.BIN, while
            // index 1234 gives 1234-SCDG1.BIN.
            string file = string.Format("{0:000}-{1}.BIN", iterationIndex, aFileName);
            string path = "";
            try
            {
                path = Path.Combine(prSaveImagesPath, file);
            }
            catch (ArgumentException ex)
            {
                // Unlike SaveLastBinary, this does not return. path stays empty, and the length
                // check below skips the write.
                ErrorManager.Instance.FireError(MessageLevel.Warning, "Failed when setting path to save next text file", ex);
            }

            if (!Directory.Exists(prSaveImagesPath))
            {
                Directory.CreateDirectory(prSaveImagesPath);
            }

            // Empty payloads produce no file.
            if (path.Length > 0 && aData.Length > 0)
            {
                using (var bw = new BinaryWriter(File.Open(path, FileMode.Create)))
                {
                    bw.Write(aData, 0, aData.Length);
                }
            }
        }

        /// <summary>
        /// Save a text file to file system, this version overwrites the last file each time
        /// </summary>
        /// <param name="aTextFileName">The file name to save</param>
        /// <param name="aTextData">The text data to save</param>
        private void SaveLastText(object aTextFileName, string aTextData)
        {
            string path = "";
            string file = string.Format("{0}.TXT", aTextFileName);
            try
            {
                path = Path.Combine(prSaveImagesPath, file);
            }
            catch (ArgumentException ex)
            {
                ErrorManager.Instance.FireError(MessageLevel.Warning, "Failed when seting path to save last text file", ex);
                return;
            }

            if (!Directory.Exists(prSaveImagesPath))
            {
                Directory.CreateDirectory(prSaveImagesPath);
            }

            using (StreamWriter sw = new StreamWriter(path))
            {
                sw.Write(aTextData);
            }
        }

        /// <summary>
        /// Save a text file to file system, this version generates a numbered text file each time
        /// </summary>
        /// <param name="aTextFileName">The file name to save</param>
        /// <param name="aTextData">The text data to save</param>
        private void SaveIterativeText(object aTextFileName, string aTextData)
        {
            int iterationIndex = (int)CoreManager.Instance.GetConfig(ConfigSetting.LastSaveImagesIndex);

            string file = string.Format("{0:000}-{1}.TXT", iterationIndex, aTextFileName);
            string path = "";
            try
            {
                path = Path.Combine(prSaveImagesPath, file);
            }
            catch (ArgumentException ex)
            {
                ErrorManager.Instance.FireError(MessageLevel.Warning, "Failed when setting path to save next text file", ex);
            }

            if (!Directory.Exists(prSaveImagesPath))
            {
                Directory.CreateDirectory(prSaveImagesPath);
            }

            // An empty code line produces no file.
            if (path.Length > 0 && aTextData.Length > 0)
            {
                using (StreamWriter sw = new StreamWriter(path))
                {
                    sw.Write(aTextData);
                }
            }
        }

        /// <summary>
        /// Save an image to file, this version overwrites the last file each time
        /// </summary>
        /// <param name="aImageFileName">The type of image that it is</param>
        /// <param name="aBitmap">The bitmap ro save to file</param>
        private void SaveLastImage(object aImageFileName, Bitmap aBitmap)
        {
            string path = "";

            // Any encoding other than JPEG is saved as PNG.
            ImageEncoding encoding = (ImageEncoding)CoreManager.Instance.GetConfig(ConfigSetting.SaveImagesEncoding);

            string extension;
            if (encoding == ImageEncoding.JPEG)
            {
                extension = "JPG";
            }
            else
            {
                extension = "PNG";
            }

            string file = string.Format("{0}.{1}", aImageFileName, extension);
            try
            {
                path = Path.Combine(prSaveImagesPath, file);
            }
            catch (ArgumentException ex)
            {
                ErrorManager.Instance.FireError(MessageLevel.Warning, "Failed when seting path to save last image", ex);
                return;
            }

            if (!Directory.Exists(prSaveImagesPath))
            {
                Directory.CreateDirectory(prSaveImagesPath);
            }

            ImageFormat format;
            if (encoding == ImageEncoding.JPEG)
            {
                format = ImageFormat.Jpeg;
            }
            else
            {
                format = ImageFormat.Png;
            }

            aBitmap.Save(path, format);

        }

        /// <summary>
        /// Save an image to file, this version generates a numbered image file each time
        /// </summary>
        /// <param name="aImageFileName">The type of image that it is</param>
        /// <param name="aBitmap">The bitmap ro save to file</param>
        private void SaveIterativeImage(object aImageFileName, Bitmap aBitmap)
        {
            int iterationIndex = (int)CoreManager.Instance.GetConfig(ConfigSetting.LastSaveImagesIndex);

            ImageEncoding encoding = (ImageEncoding)CoreManager.Instance.GetConfig(ConfigSetting.SaveImagesEncoding);

            string extension;
            if (encoding == ImageEncoding.JPEG)
            {
                extension = "JPG";
            }
            else
            {
                extension = "PNG";
            }

            string file = string.Format("{0:000}-{1}.{2}", iterationIndex, aImageFileName, extension);
            string path = "";
            try
            {
                path = Path.Combine(prSaveImagesPath, file);
            }
            catch (ArgumentException ex)
            {
                ErrorManager.Instance.FireError(MessageLevel.Warning, "Failed when setting path to save next image", ex);
            }

            if (!Directory.Exists(prSaveImagesPath))
            {
                Directory.CreateDirectory(prSaveImagesPath);
            }

            // An empty path means Path.Combine failed, so the image is not written.
            if (path.Length > 0)
            {
                ImageFormat format;
                if (encoding == ImageEncoding.JPEG)
                {
                    format = ImageFormat.Jpeg;
                }
                else
                {
                    format = ImageFormat.Png;
                }

                aBitmap.Save(path, format);
            }
        }

        /// <summary>
        /// Event handler for pc power changes, used to handle the reader's resume and supend state
        /// </summary>
        /// <param name="sender">Ignored</param>
        /// <param name="e">Used to check the status of the pc power</param>
        void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // This handler runs on a system-event thread, so it blocks that thread while sleeping
            // or polling.
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    // Waits 5 s after resume before restoring the saved state.
                    Thread.Sleep(5000);
                    FullPageReader.SetState(prPreviousState, true);
                    break;
                case PowerModes.Suspend:
                    FullPageReaderState state = FullPageReader.GetState();

                    // Recorded even for states that are not suspended below, so resume may try to
                    // restore an error or shutdown state.
                    prPreviousState = state;

                    switch (state)
                    {
                        case FullPageReaderState.eRsNotInitialised:
                        case FullPageReaderState.eRsError:
                        case FullPageReaderState.eRsShutdown:
                            // Don't set the state
                            break;
                        case FullPageReaderState.eRsSuspended:
                            break;
                        default:
                            FullPageReader.SetState(FullPageReaderState.eRsSuspended, true);

                            // Poll to ensure that the Reader has been suspended, for at most 5 s
                            // (500 polls), since a reader that cannot change state never would
                            int lPolls = 0;
                            do
                            {
                                Thread.Sleep(10);
                                state = FullPageReader.GetState();
                            }
                            while (state == prPreviousState && ++lPolls < 500);
                            break;
                    }

                    break;
            }
        }
        #endregion
    }
}
