using ReaderExpoCore.Source.Feature;
using ReaderExpoCore.Source.FloatingDialogue;
using ReaderExpoCore.Source.FloatingPanel;
using ReaderExpoCore.Source.FloatingWindow;
using ReaderExpoCore.Source.Hotkey;
using ReaderExpoCore.Source.Interface;
using ReaderExpoCore.Source.Reader;
using ReaderExpoCore.Source.Scheme;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ReaderExpoCore.Source
{
    /// <summary>
    /// Singleton exception to indicate the core has not yet been initialised.
    /// </summary>
    public class CoreNotInitialisedException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CoreNotInitialisedException() : base("ReaderExpoCore not initialised") {}
    }

    /// <summary>
    /// Singleton exception to indicate the core has already been initialised.
    /// </summary>
    public class CoreAlreadyInitialisedException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CoreAlreadyInitialisedException() : base("ReaderExpoCore already initialised") {}
    }

    /// <summary>
    /// Singleton class which serves as the interface to and from the core in ReaderExpo.
    /// Holds references to all of the "Managers" which provide functionality for the application.
    /// </summary>
    public class CoreManager
    {
        #region Singleton Implementation
        /// <summary>
        /// Read without a lock on the fast path in Instance and in CreateInstance, so the field is
        /// volatile to keep other threads from seeing a stale null.
        /// </summary>
        private static volatile CoreManager prInstance;

        /// <summary>
        /// Access to the instance of the singleton. Exception if <see cref="CoreNotInitialisedException"/> if not yet initialised. See: <see cref="CreateInstance"/>
        /// </summary>
        public static CoreManager Instance
        {
            get
            {
                // The unlocked check throws early on the common uninitialised path; the second
                // check under the lock re-reads the volatile field before returning it.
                if (prInstance == null)
                {
                    throw new CoreNotInitialisedException();
                }
                lock (prSyncInstance) //Thread safe lock.
                {
                    if (prInstance == null)
                    {
                        throw new CoreNotInitialisedException();
                    }
                    return prInstance;
                }
            }
        }

        /// <summary>
        /// Required to create the core singleton instance. Initialise to use the core.
        /// </summary>
        /// <exception cref="CoreAlreadyInitialisedException">Thrown if the singleton is already initialised, ie, trying to initialise the core twice.</exception>
        /// <param name="aMainForm">Top level window reference.</param>
        /// <param name="aContainerPanel">Panel that windows and dialogues will be placed on in the context of the core.</param>
        /// <param name="aInterfaceCallback">Callback function for when a <see cref="InterfaceDefinition"/> instance provides exception/message feedback.</param>
        /// <param name="aInitCallback">Callback function once initialisation is complete.</param>
        /// <param name="aGetConfigCallback">Callback function to retrieve configs.</param>
        /// <param name="aSetConfigCallback">Callback function to store configs.</param>
        /// <param name="aWindowsInitCallback">Callback called once windows and dialogues have been initialised and set up.</param>
        public static void CreateInstance(Form aMainForm, Panel aContainerPanel, InterfaceCallback aInterfaceCallback, InitCallback aInitCallback, GetConfigCallback aGetConfigCallback, SetConfigCallback aSetConfigCallback, SchemeInitCallback aWindowsInitCallback)
        {
            // CreateInstance takes no lock, so two threads calling it at once could both pass this
            // check; it is meant to be called once, from the UI thread at start-up.
            if (prInstance != null)
            {
                throw new CoreAlreadyInitialisedException();
            }
            // The constructor builds only the reader manager, so the other managers stay null
            // until the reader reports it is connected and InitCallback runs.
            prInstance = new CoreManager(aMainForm, aContainerPanel, aInterfaceCallback, aInitCallback, aGetConfigCallback, aSetConfigCallback, aWindowsInitCallback);
        }
        #endregion

        /// <summary>
        /// Handler for KeyDown events. Used to listen to "hotkeys".
        /// </summary>
        public KeyEventHandler KeyDownEventHandler
        {
            get
            {
                // prHotkeyMgr is only created in InitCallback, so reading this before the reader
                // has connected throws a NullReferenceException.
                return prHotkeyMgr.KeyDownEventHandler;
            }
        }

        /// <summary>
        /// The container panel that windows and dialogues will be placed on within the application.
        /// </summary>
        public Panel ContainerPanel
        {
            get
            {
                return prContainerPanel;
            }
        }

        /// <summary>
        /// The manager tracking what features are available to the instance based on the connected reader and a selected scheme.
        /// </summary>
        public FeatureManager FeatureManager
        {
            get
            {
                return prFeatureMgr;
            }
        }

        /// <summary>
        /// The manager which handles dialogues within the application.
        /// </summary>
        public FloatingDialogueManager DialogueManager
        {
            get
            {
                return prDialogueMgr;
            }
        }

        /// <summary>
        /// The manager which handles forms which are movable on the screen,
        /// for example, a floating create document form should be able to be moved by the user.
        /// </summary>
        public Dictionary<string,FloatingPanelManager> PanelManager
        {
            get
            {
                return prPanelMgr;
            }
        }

        /// <summary>
        /// Manager which tracks and enforces the scheme for the application, eg, the scheme "Document Reader" or "System Keyboard".
        /// </summary>
        public SchemeManager SchemeManager
        {
            get
            {
                return prSchemeMgr;
            }
        }

        /// <summary>
        /// Manager for hotkeys within the application. Currently there is a default space hotkey, but this can be extended to be scheme based.
        /// </summary>
        public HotkeyManager HotkeyManager
        {
            get
            {
                return prHotkeyMgr;
            }
        }

        /// <summary>
        /// Provides an access point for windows on the panel. Ordinarily dialogues and floating panels would use this for creating windows.
        /// </summary>
        public Dictionary<string,FloatingWindowManager> FloatingWindowManager
        {
            get
            {
                return prWindowMgr;
            }
        }

        /// <summary>
        /// Manager and access point for interactions with the reader and its configuration.
        /// </summary>
        public ReaderManager ReaderManager
        {
            get
            {
                return prReaderMgr;
            }
        }

        /// <summary>
        /// Callback which is called when an <see cref="InterfaceDefinition"/> encounters an error, message or status update.
        /// </summary>
        public InterfaceCallback InterfaceCallback
        {
            get
            {
                return prInterfaceCallback;
            }
        }

        /// <summary>
        /// Allows outside usage of the core to handle config from the ReaderExpo itself.
        /// </summary>
        public GetConfigCallback GetConfig
        {
            get
            {
                return prGetConfigCallback;
            }
        }


        /// <summary>
        /// Allows outside usage of the core to handle config from the ReaderExpo itself.
        /// </summary>
        public SetConfigCallback SetConfig
        {
            get
            {
                return prSetConfigCallback;
            }
        }

        /// <summary>
        /// The callback which is called when the windows and dialogues are initialised and set up in the core, see <see cref="CreateInstance"/>.
        /// </summary>
        public SchemeInitCallback SchemeInitCallback
        {
            get
            {
                return prWindowsInitCallback;
            }
        }


        /// <summary>
        /// Private constructor which uses the singleton instance pattern.
        /// </summary>
        /// <param name="aMainForm">See <see cref="Instance"/></param>
        /// <param name="aContainerPanel">See <see cref="Instance"/></param>
        /// <param name="aInterfaceCallback">See <see cref="Instance"/></param>
        /// <param name="aInitCallback">See <see cref="Instance"/></param>
        /// <param name="aGetConfigCallback">See <see cref="Instance"/></param>
        /// <param name="aSetConfigCallback">See <see cref="Instance"/></param>
        /// <param name="aWindowsInitCallback">See <see cref="Instance"/></param>
        private CoreManager(Form aMainForm, Panel aContainerPanel, InterfaceCallback aInterfaceCallback, InitCallback aInitCallback, GetConfigCallback aGetConfigCallback, SetConfigCallback aSetConfigCallback, SchemeInitCallback aWindowsInitCallback)
        {
            prMainForm = aMainForm;
            prContainerPanel = aContainerPanel;
            prInterfaceCallback = aInterfaceCallback;
            prInitCallback = aInitCallback;
            prGetConfigCallback = aGetConfigCallback;
            prSetConfigCallback = aSetConfigCallback;
            prWindowsInitCallback = aWindowsInitCallback;
            // Called last, after every callback field is set, because the reader manager is handed
            // InitCallback, which later invokes prInitCallback.
            InitCoreModules();
        }

        /// <summary>
        /// Initialises the core which, at its basic level, just initialises communication with the reader.
        /// </summary>
        public void Initialise()
        {
            // Connecting the reader is what eventually triggers InitCallback and so builds the
            // rest of the managers.
            prReaderMgr.Initialise();
        }

        /// <summary>
        /// Deinitialises the core. Closes threads, and disconnects from the reader.
        /// </summary>
        public void Deinitialise()
        {
            prReaderMgr.Deinitialise();
        }

        /// <summary>
        /// Clears any windows in the windows manager, which also removes them from screen.
        /// </summary>
        public void ClearWindowManagers()
        {
            // Every caller that touches the window and panel dictionaries from another thread must
            // take this same lock, or the foreach loops can throw on a changed collection.
            lock(lockWindowManagers) { //So it is possible to call this from another thread, do the thread blocking
                // Panels are deactivated before the windows because each panel manager wraps a
                // window manager from the window dictionary.
                foreach (KeyValuePair<string, FloatingPanelManager> pair in PanelManager)
                {
                    pair.Value.DeactivateAllPanels();
                }
                // After Clear the "" default entries are gone too, so prWindowMgr[""] lookups fail
                // until InitCallback runs again and re-adds them.
                PanelManager.Clear();
                foreach (KeyValuePair<string, FloatingWindowManager> pair in FloatingWindowManager)
                {
                    pair.Value.DeactivateAllFloatingWindows();
                }
                FloatingWindowManager.Clear();
            }
        }

        private void InitCoreModules()
        {
            // Only the reader manager can exist before a reader is connected; the others depend on
            // it.
            prReaderMgr = new ReaderManager(InitCallback);
            //All the other modules are reinitialised when a reader is connected (can't do before) see: InitCallback and MainForm.RequestReader()
        }

        /// <summary>
        /// Runs on every reader connection and replaces all managers with fresh instances, so any
        /// reference kept to an earlier manager goes stale.
        /// </summary>
        private void InitCallback()
        {
            //Init modules
            prHotkeyMgr = new HotkeyManager();
            // Space is routed to HardcodedHotkeys, which clears the content of the active scheme.
            prHotkeyMgr.AddHotkey(Keys.Space, HardcodedHotkeys);
            prWindowMgr = new Dictionary<string, FloatingWindowManager>();
            // The empty-string key is the default window manager, and the default panel manager
            // below is built on this same instance.
            prWindowMgr.Add("", new FloatingWindowManager(prContainerPanel));
            // The dialogue manager gets its own window manager, separate from the "" entry, so
            // dialogues are not removed by the window dictionary's own code.
            prDialogueMgr = new FloatingDialogueManager(new FloatingWindowManager(prContainerPanel));
            prSchemeMgr = new SchemeManager();
            prPanelMgr = new Dictionary<string, FloatingPanelManager>();
            // Must come after prWindowMgr[""] is added, because it looks that entry up by key.
            prPanelMgr.Add("",new FloatingPanelManager(prWindowMgr[""]));
            prFeatureMgr = new FeatureManager();

            //Invoke whatever is defined as the callback.
            prInitCallback.Invoke();
        }
        private void HardcodedHotkeys(Keys aKeys)
        {
            if (aKeys == Keys.Space)
            {
                // Relies on SchemeManager being set, which is true once InitCallback has run,
                // since that is where the hotkey is registered.
                SchemeManager.ClearContentOnActiveScheme();
            }
        }

        private Form prMainForm;
        private Panel prContainerPanel;
        private ReaderManager prReaderMgr;
        private Dictionary<string,FloatingWindowManager> prWindowMgr;
        private FloatingDialogueManager prDialogueMgr;
        private SchemeManager prSchemeMgr;
        private Dictionary<string,FloatingPanelManager> prPanelMgr;
        private FeatureManager prFeatureMgr;
        private HotkeyManager prHotkeyMgr;

        private InterfaceCallback prInterfaceCallback;
        private InitCallback prInitCallback;
        private GetConfigCallback prGetConfigCallback;
        private SetConfigCallback prSetConfigCallback;
        private SchemeInitCallback prWindowsInitCallback;
        /// <summary>
        /// Static so it guards the static instance field; lockWindowManagers below is per instance.
        /// </summary>
        private static object prSyncInstance = new object();
        private object lockWindowManagers = new object();
    }
}
