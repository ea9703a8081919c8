using System;
using System.Collections.Generic;
using ReaderExpoCore.Source.FloatingPanel;
using ReaderExpoCore.Source.Utils;
using System.Windows.Forms;
using ReaderExpoCore.Source.FloatingWindow;
using System.IO;
using TORRADOR.Readers.FullPage;
using ReaderExpoCore.Source;
using ReaderExpoCore.Source.Scheme.Serialiser;
using System.Drawing;
using System.Xml;

namespace ReaderExpoCore.Source.Scheme
{
    /// <summary>
    /// Keeps every scheme known to the application and the name of the one on screen. Each
    /// successful AddScheme rewrites the user scheme file.
    /// </summary>
    public sealed class SchemeManager
    {
        #region Members...
        /// <summary>
        /// List of all the current Schemes that the SchemeManager is aware of.
        /// </summary>
        private List<Scheme> prSchemes;
        /// <summary>
        /// Object used for locking the schemes so that they can only be accessed by one thread at a time.
        /// </summary>
        private object lockerSchemes = new object();
        /// <summary>
        /// The name of the scheme that is currently active in the application.
        /// </summary>
        private string prActiveScheme = "";
        #endregion

        #region Creation & Destruction...
        /// <summary>
        /// Constructor for SchemeManager.
        /// </summary>
        public SchemeManager()
        {
            prSchemes = new List<Scheme>();
        }
        #endregion

        #region Private Properties...
        /// <summary>
        /// Gets the scheme file version number.
        /// </summary>
        internal VersionNumber SchemesFileVersion
        {
            get
            {
                // This is the current file version. DeserialiseSchemes loads files of exactly this
                // version directly and upgrades 1.1 and 1.2 files towards it. Every save stamps
                // files with this value.
                return new VersionNumber(1, 3);
            }
        }
        #endregion

        #region Public Properties...
        /// <summary>
        /// Gets a list of scheme names.
        /// </summary>
        public List<string> SchemeNames
        {
            get
            {
                // A new list is built on each call, so changes the caller makes to it do not
                // affect the manager.
                List<string> lSchemeNames = new List<string>();

                foreach (Scheme scheme in prSchemes)
                {
                    lSchemeNames.Add(scheme.Name);
                }
                return lSchemeNames;
            }
        } // Get SchemeNames

        /// <summary>
        /// Gets the currently active scheme name.
        /// </summary>
        public string ActiveSchemeName
        {
            get
            {
                return prActiveScheme;
            }
        } // Get ActiveSchemeName

        /// <summary>
        /// Gets a list of all the current schemes.
        /// </summary>
        public List<Scheme> Schemes
        {
            get
            {
                // This returns the live list rather than a copy, so callers that add or remove
                // entries bypass hotkey registration and saving.
                return prSchemes;
            }
        } // Schemes
        #endregion

        #region Public Methods...
        /// <summary>
        /// Finds a scheme by name in the scheme manager and returns it. Null is returned if no scheme can be found.
        /// </summary>
        /// <param name="aName">The name of the scheme to find.</param>
        /// <returns>The scheme.</returns>
        public Scheme GetScheme(string aName)
        {
            Scheme returnScheme = null;

            // A null or empty name skips the search, so it falls through to the warning and
            // returns null.
            if ((aName != null) && (aName.Length > 0))
            {
                foreach (Scheme curScheme in Schemes)
                {
                    if (curScheme.Name == aName)
                    {
                        returnScheme = curScheme;
                        break;
                    }
                }
            }

            if (returnScheme == null)
            {
                ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Could not find scheme {0}.", aName), null);
                return null;
            }

            return returnScheme;
        } // GetScheme()

        /// <summary>
        /// Checks whether the scheme with the given <paramref name="aName"/> is registered with the SchemeManager.
        /// </summary>
        /// <param name="aName">The name of the scheme to find.</param>
        /// <returns>The value of boolean is true if the scheme with the given <paramref name="aName"/> exists.
        /// If the scheme is not registered with the SchemeManager the value is false.</returns>
        public bool HasScheme(string aName)
        {
            bool returnBool = false;

            // The name must not be null, because its Length is read before anything else. Names
            // match with string equality, which is ordinal and case-sensitive.
            if (aName.Length > 0)
            {
                foreach (Scheme curScheme in prSchemes)
                {
                    if (curScheme.Name == aName)
                    {
                        returnBool = true;
                        break;
                    }
                }
            }

            return returnBool;
        } // HasScheme()
        
        /// <summary>
        /// Finds and returns the current active scheme.
        /// </summary>
        /// <returns>Returns the active scheme. Returns null if there is no active scheme.</returns>
        public Scheme GetActiveScheme()
        {
            return GetScheme(ActiveSchemeName);
        } // GetActiveScheme()

        /// <summary>
        /// Method that identifies if the SchemeManager already has an active scheme.
        /// </summary>
        /// <returns>True if the is an active scheme; False if not.</returns>
        public bool HasActiveScheme()
        {
            // HideScheme sets the active name to null, so it is checked before HasScheme reads its
            // Length.
            if (ActiveSchemeName == null)
            {
                return false;
            }

            return HasScheme(ActiveSchemeName);
        } // HasActiveScheme()
        
        /// <summary>
        /// Method for adding the Scheme which is passed to the Scheme container within the Scheme Manager if no Scheme by the same name already exists.
        /// </summary>
        /// <param name="aScheme">The Scheme to be added.</param>
        public void AddScheme(Scheme aScheme)
        {
            // A name that is already registered is rejected with a warning. The existing scheme,
            // its hotkey and the file are left unchanged.
            if (HasScheme(aScheme.Name))
            {
                ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Couldn't add new scheme {0} because a scheme by that name already exists.", aScheme.Name), null);
                return;
            }

            // Panels are pruned before the hotkey is registered and the scheme is stored. The file
            // is then saved on every single add, so adding n schemes writes the file n times.
            aScheme = RepairScheme(aScheme);
            CoreManager.Instance.HotkeyManager.AddHotkey(aScheme.Hotkey, new Source.Hotkey.HotkeyCallback(HotkeyPressed));
            prSchemes.Add(aScheme);

            SaveSchemes();
        } // AddScheme()


        /// <summary>
        /// Update member variables to be consistent with newly added param.
        /// </summary>
        /// <param name="aSchemeToReplace"></param>
        /// <param name="aReplacement"></param>
        public void ReplaceScheme(string aSchemeToReplace, Scheme aReplacement) 
        {
            // Every entry with a matching name is replaced. Hotkeys are not re-registered and the
            // file is not saved here.
            for(int i = 0; i < prSchemes.Count; i++ ) 
            {
                if(prSchemes[i].Name == aSchemeToReplace)
                    prSchemes[i] = aReplacement;
            }
        } // ReplaceScheme


        /// <summary>
        /// This function will compare the panels in PanelDetails with the panels found in PanelManager 
        /// (which contain references to the panels currently in the user interface).
        /// If a panel already exists in the user interface it will be disposed and
        /// removed from the PanelDetails' corresponding lists.
        /// </summary>
        /// <param name="aScheme">A scheme for modification.</param>
        private Scheme RepairScheme(Scheme aScheme)
        {
            foreach (PanelDetails panelDetails in aScheme.PanelDetails)
            {
                // IDs are copied first because matching entries are removed from PanelIDs inside
                // the loop that walks them.
                EnumContainer[] currentPanelIDs = new EnumContainer[panelDetails.PanelIDs.Count];

                panelDetails.PanelIDs.CopyTo(currentPanelIDs);

                // A panel group with no live FloatingPanelManager is left untouched.
                FloatingPanelManager currentManager = CoreManager.Instance.PanelManager.ContainsKey(panelDetails.PanelName) ? CoreManager.Instance.PanelManager[panelDetails.PanelName] : null;

                if (currentManager != null)
                {
                    foreach (EnumContainer currentID in currentPanelIDs)
                    {
                        // An ID is dropped when the manager does not know it or when its panel is
                        // disabled.
                        bool lMarkedForRemoval = !currentManager.HasPanel(currentID);

                        if (!lMarkedForRemoval)
                        {
                            lMarkedForRemoval = currentManager.GetPanel(currentID).Disabled;
                        }

                        if (lMarkedForRemoval)
                        {
                            // PanelIDs, PanelPositions and PanelSizes are parallel lists sharing
                            // one index. Removing at the same index keeps them aligned. The count
                            // checks allow the position and size lists to be shorter than the ID
                            // list.
                            for (int i = 0; i < panelDetails.PanelIDs.Count; ++i)
                            {
                                if (panelDetails.PanelIDs[i] == currentID)
                                {
                                    if (panelDetails.PanelIDs.Count > i)
                                    {
                                        panelDetails.PanelIDs.RemoveAt(i);
                                    }
                                    if (panelDetails.PanelPositions.Count > i)
                                    {
                                        panelDetails.PanelPositions.RemoveAt(i);
                                    }
                                    if (panelDetails.PanelSizes.Count > i)
                                    {
                                        panelDetails.PanelSizes.RemoveAt(i);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return aScheme;
        } // RepairScheme()

        /// <summary>
        /// Method for removing all Schemes from the Scheme container within the Scheme Manager.
        /// </summary>
        public void RemoveAllSchemes()
        {
            // A snapshot is taken because RemoveScheme removes items from prSchemes while this
            // loop runs.
            Scheme[] lArray = new Scheme[prSchemes.Count];
            prSchemes.CopyTo(lArray);

            foreach (Scheme scheme in lArray)
            {
                RemoveScheme(scheme.Name);
            }
        } // RemoveAllSchemes()

        /// <summary>
        /// Method that allows you to remove a defined Scheme from the Scheme container within the Scheme Manager.
        /// </summary>
        /// <param name="aName">The name of the Scheme to be removed.</param>
        public void RemoveScheme(string aName)
        {
            if (!HasScheme(aName))
            {
                ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Could not find scheme {0} and so cannot remove the scheme.", aName), null);
                return;
            }

            Scheme lScheme = GetScheme(aName);

            // The hotkey is released before the scheme leaves the list, so HotkeyPressed can no
            // longer select it.
            CoreManager.Instance.HotkeyManager.RemoveHotkey(lScheme.Hotkey);
            prSchemes.Remove(lScheme);
        } // RemoveScheme()

        /// <summary>
        /// Method for creating Scheme panels.
        /// </summary>
        /// <param name="aScheme">Scheme.</param>
        public void CreateSchemePanels(Scheme aScheme)
        {
            // HideScheme clears the existing window managers first, because the Add calls below
            // use the same dictionary keys and would clash with leftover entries.
            HideScheme(prActiveScheme);

            // Remove any existing TabControls since they will otherwise be added to the Scheme
            // if there is more than one scheme defined.
            foreach (Control lControl in CoreManager.Instance.ContainerPanel.Controls)
            {
                // Tab controls left by a previously shown scheme are removed so their tabs do not
                // stack up under the new scheme.
                if (lControl is TabControl)
                {
                    CoreManager.Instance.ContainerPanel.Controls.Remove(lControl);
                    // Disposing it disposes its tab pages and their panels too.
                    lControl.Dispose();
                }
            }
            
            // With more than one panel group, each group gets its own tab and its managers are
            // keyed by PanelName. A single group is keyed by the scheme name and sits directly on
            // the container panel.
            if (aScheme.PanelDetails.Count > 1)
            {
                // This panel has multiple floating window managers embedded within it, each being
                // identified by a corresponding panel in a tab on the TabControl.
                TabControl lTabs = new TabControl();
                lTabs.Dock = DockStyle.Fill;
                CoreManager.Instance.ContainerPanel.Controls.Add(lTabs);

                int lCount = 0;

                foreach (PanelDetails curPanelDetails in aScheme.PanelDetails)
                {
                    // Add a tab for each panel in the tab control.
                    lTabs.TabPages.Add(curPanelDetails.PanelName);

                    // Create a Panel for the Floating Window Managers
                    Panel lPanelFloatingWindowArea = new Panel();
                    lPanelFloatingWindowArea.Dock = DockStyle.Fill;
                    lPanelFloatingWindowArea.AutoScroll = true;
                    lPanelFloatingWindowArea.BackColor = Color.FromArgb(62, 70, 73);
                    // lCount always equals the index of the tab page added just above.
                    lTabs.TabPages[lCount].Controls.Add(lPanelFloatingWindowArea);
                    CoreManager.Instance.FloatingWindowManager.Add(curPanelDetails.PanelName, new FloatingWindowManager(lPanelFloatingWindowArea));

                    CoreManager.Instance.PanelManager.Add(curPanelDetails.PanelName, new FloatingPanelManager(CoreManager.Instance.FloatingWindowManager[curPanelDetails.PanelName]));
                    lCount++;
                }
                
            }
            else
            {
                // This panel only has one Floating Window Manager and thus does not need a tab control.
                CoreManager.Instance.FloatingWindowManager.Add(aScheme.Name, new FloatingWindowManager(CoreManager.Instance.ContainerPanel));
                CoreManager.Instance.PanelManager.Add(aScheme.Name, new FloatingPanelManager(CoreManager.Instance.FloatingWindowManager[aScheme.Name]));
            }
            CoreManager.Instance.SchemeInitCallback(aScheme.Name);
        }
        /// <summary>
        /// Method that allows shows the Scheme which has the name which was passed in.
        /// </summary>
        /// <param name="aName">The name of the panes which is to be displayed.</param>
        /// <returns>Boolean which is true is the positions can be reset.</returns>
        public bool ShowScheme(string aName)
        {
            // CreateSchemePanels calls HideScheme, which takes this same lock. Monitor locks are
            // re-entrant, so the same thread does not deadlock.
            lock (lockerSchemes)
            {
                bool lSuccess = true;

                if ((aName == null) || (!HasScheme(aName)))
                {
                    ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Could not show scheme '{0}'.", aName), null);
                    lSuccess = false;
                }

                if (lSuccess)
                {
                    Scheme lScheme = GetScheme(aName);
                    CreateSchemePanels(lScheme);
                    // Stored positions and sizes are applied before HandleSchemeChange activates
                    // the panels.
                    ResetPanelPositions(lScheme);

                    if (!HandleSchemeChange(aName, true))
                    {
                        ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Failed while attempting to show scheme {0}.", aName), null);
                        lSuccess = false;
                    }
                }
                if (lSuccess)
                {
                    // The active name is set only after every earlier step succeeded. On failure
                    // it stays null, because CreateSchemePanels hid the previous scheme. The
                    // result then depends on CommitSettingChanges.
                    prActiveScheme = aName;
                    lSuccess = CoreManager.Instance.ReaderManager.CommitSettingChanges();
                    CoreManager.Instance.DialogueManager.DeactivateAllDialogues();
                }

                return lSuccess;
            }
        } // ShowScheme()
        
        /// <summary>
        /// Method that allows hides the Scheme which has the name which was passed in.
        /// </summary>
        /// <param name="aName">Name of Scheme.</param>
        public void HideScheme(string aName)
        {
            lock (lockerSchemes)
            {
                CoreManager.Instance.ClearWindowManagers();                
                prActiveScheme = null;
            }
        } // HideScheme()

        /// <summary>
        /// Method that periodically updates panel positions.
        /// </summary>
        public void UpdatePanelPositions()
        {
            bool lSuccess = true;

            // If no scheme is active, nothing is recorded and a warning is raised.
            if (!HasActiveScheme())
            {
                ErrorManager.Instance.FireError(MessageLevel.Warning, "Failed to save the panel positions because no scheme is active.", null);
                lSuccess = false;
            }

            if (lSuccess)
            {
                foreach (KeyValuePair<string, FloatingPanelManager> kvp in CoreManager.Instance.PanelManager)
                {
                    // Each PanelManager key is assumed to have PanelDetails in the active scheme.
                    PanelDetails lPanelDetails = GetActiveScheme().GetPanelDetailsByName(kvp.Key);

                    for (int j = 0; j < lPanelDetails.PanelIDs.Count; ++j)
                    {
                        FloatingPanel.FloatingPanel lPanel = kvp.Value.GetPanel(lPanelDetails.PanelIDs[j]);

                        if (lPanel == null)
                        {
                            ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Unable to save panel {0}'s position because it could not be found.", lPanelDetails.PanelIDs[j].ToString()), null);
                        }
                        else
                        {
                            // Writing by index j requires PanelPositions to be at least as long as
                            // PanelIDs (HandleSchemeChange pads it). Sizes are stored only for
                            // resizable panels.
                            lPanelDetails.PanelPositions[j] = new Point(lPanel.Left, lPanel.Top);

                            if ((lPanel.Capabilities & Capability.Resizable) != 0)
                            {
                                // A sizes list stored shorter than PanelIDs is padded up to j.
                                while (lPanelDetails.PanelSizes.Count <= j)
                                {
                                    lPanelDetails.PanelSizes.Add(Size.Empty);
                                }
                                lPanelDetails.PanelSizes[j] = new Size(lPanel.Width, lPanel.Height);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Methods...
        /// <summary>
        /// Method that returns panels to stored positions.
        /// </summary>
        /// <param name="aScheme">Scheme which contains the panels to be returned to their stored locations.</param>
        public void ResetPanelPositions(Scheme aScheme)
        {
            if (aScheme == null) // Fix issue where sometimes aScheme was null.
            {
                return;
            }

            foreach (PanelDetails lPanelDetails in aScheme.PanelDetails)
            {
                for (int j = 0; j < lPanelDetails.PanelIDs.Count; ++j)
                {
                    FloatingPanel.FloatingPanel lPanel = CoreManager.Instance.PanelManager.ContainsKey(lPanelDetails.PanelName) ? CoreManager.Instance.PanelManager[lPanelDetails.PanelName].GetPanel(lPanelDetails.PanelIDs[j]) : null;

                    if (lPanel == null)
                    {
                        ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Unable to reset panel {0}'s position because it could not be found.", lPanelDetails.PanelIDs[j].ToString()), null);
                    }
                    else if (lPanelDetails.PanelPositions.Count > j)
                    {
                        lPanel.Left = lPanelDetails.PanelPositions[j].X;
                        lPanel.Top = lPanelDetails.PanelPositions[j].Y;

                        if ((lPanelDetails.PanelSizes.Count > j) && ((lPanel.Capabilities & Capability.Resizable) != 0))
                        {
                            lPanel.Width = lPanelDetails.PanelSizes[j].Width;
                            lPanel.Height = lPanelDetails.PanelSizes[j].Height;
                        }
                    }
                }
            }
        } // ResetPanelPositions()



        /// <summary>
        /// Method for importing schemes from the given xml file.
        /// </summary>
        /// <param name="aPath">The given xml file.</param>
        public void ImportSchemes(string aPath)
        {
            DeserialiseSchemes(aPath, false);
        } // ImportSchemes()

        /// <summary>
        /// Method for exporting schemes to the given xml location.
        /// </summary>
        /// <param name="aPath">The given xml location.</param>
        public void ExportSchemes(string aPath)
        {
            SerialiseSchemes(aPath);
        } // ExportSchemes()

        /// <summary>
        /// Method for loading schemes.
        /// </summary>
        /// <param name="aRevertToDefault">Bool.</param>
        public void LoadSchemes(bool aRevertToDefault)
        {
            // The user file lives in the config area, at the same path SaveSchemes writes to.
            DeserialiseSchemes(Path.Combine(Utilities.GetConfigAreaLocation(), "UserSchemes.xml"), aRevertToDefault);
        } // LoadSchemes()
        
        /// <summary>
        /// Method that saves a scheme.
        /// </summary>
        public void SaveSchemes() 
        {
            SerialiseSchemes(Path.Combine(Utilities.GetConfigAreaLocation(), "UserSchemes.xml"));
        } // SaveSchemes()

        /// <summary>
        /// Method for showing scheme from settings.
        /// </summary>
        /// <param name="aPanelIDs">List.</param>
        public void ShowSchemeFromSettings(List<EnumContainer> aPanelIDs) 
        {
            return;
        } // ShowSchemeFromSettings()

        /// <summary>
        /// Method which returns all known schemes.
        /// </summary>
        /// <returns>A List where the elements contained in the list are of the type Scheme.</returns>
        public List<Scheme> GetAllSchemes()
        {
            // A shallow copy is returned: the list is new but the Scheme objects are shared.
            Scheme[] lSchemeArray = new Scheme[prSchemes.Count];
            prSchemes.CopyTo(lSchemeArray, 0);
            return new List<Scheme>(lSchemeArray);
        } // GetAllSchemes()

        /// <summary>
        /// Call <see cref="FloatingPanelManager.ClearContent()"/> on each floating panel 
        /// manager in a scheme, to clear the contents of each floating panel.
        /// </summary>
        public void ClearContentOnActiveScheme()
        {
            if (HasActiveScheme()){
                Scheme schemeToClear = GetScheme(ActiveSchemeName);
                foreach(PanelDetails panelDetails in schemeToClear.PanelDetails){
                    foreach (EnumContainer panelId in panelDetails.PanelIDs){ 
                        FloatingPanelManager panelManager = CoreManager.Instance.PanelManager[panelDetails.PanelName];
                        if(panelManager.HasPanel(panelId)){
                            panelManager.GetPanel(panelId).ClearContent();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When a hotkey is pressed the Scheme which is registered with the Hotkey is perfromed.
        /// </summary>
        /// <param name="aKey">The hotkey which was pressed.</param>
        private void HotkeyPressed(Keys aKey)
        {
            // If several schemes share a hotkey, the first one in list order is shown.
            foreach (Scheme curScheme in prSchemes)
            {
                if (aKey == curScheme.Hotkey)
                {
                    ShowScheme(curScheme.Name);
                    break;
                }
            }
        }

        /// <summary>
        /// When a scheme manager handles a scheme change it will enable the relevant plugins and show the correct panels
        /// specified by the scheme.
        /// </summary>
        /// <param name="aName">The name of the scheme that is going to be switched to.</param>
        /// <param name="aShowScheme">Boolean which is true if the scheme is to be shown.</param>
        /// <returns>Boolean containing whether or not the event was handled successfully.</returns>
        private bool HandleSchemeChange(string aName, bool aShowScheme)
        {
            bool lSuccess = true;

            // The name "Use Reader Settings" skips the existence check.
            if (aName != "Use Reader Settings")
            {
                if ((aName == null) || (!HasScheme(aName)))
                {
                    ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Could not hide scheme {0}.", aName), null);
                    lSuccess = false;
                }
            }
            
            if (lSuccess)
            {
                Scheme lScheme = GetScheme(aName);                
                // All plug-ins are disabled first, so only the scheme's own ActivePlugins end up
                // enabled.
                CoreManager.Instance.ReaderManager.DisableAllPlugins();
                CoreManager.Instance.ReaderManager.EnablePlugins(lScheme.ActivePlugins);

                foreach (KeyValuePair<string, FloatingPanelManager> kvp in CoreManager.Instance.PanelManager)
                {
                    PanelDetails panelDetail = lScheme.GetPanelDetailsByName(kvp.Key);

                    if (panelDetail != null)
                    {
                        for (int j = 0; j < panelDetail.PanelIDs.Count; ++j)
                        {
                            EnumContainer lEnumContainer = panelDetail.PanelIDs[j];

                            // Missing positions are padded with (0,0) so PanelPositions[j] is
                            // valid. Example: 3 IDs and 1 position give a difference of 2, the
                            // loop runs twice, and the list grows to 3.
                            if (panelDetail.PanelPositions.Count < panelDetail.PanelIDs.Count)
                            {
                                int lDifference = panelDetail.PanelIDs.Count - panelDetail.PanelPositions.Count;
                                int lOldCount = panelDetail.PanelPositions.Count - 1;
                                for (int n = lOldCount; n < lOldCount + lDifference; n++)
                                {
                                    panelDetail.PanelPositions.Add(new System.Drawing.Point(0, 0));
                                }
                            }

                            kvp.Value.ActivatePanel(lEnumContainer, panelDetail.PanelPositions[j], lScheme.FeatureParams.GetActiveParams());
                        }
                    }
                }
            }
            
            return lSuccess;
        } // HandleSchemeChange()

        /// <summary>
        /// Method which loads a Scheme from a file.
        /// </summary>
        /// <param name="aPath">The directory which contains the configuration file.</param>
        /// <param name="aSchemesVersionNum">The version of the deserialised scheme.</param>
        /// <returns>Scheme.</returns>
        private List<Scheme> LoadSchemeFile(string aPath, out VersionNumber aSchemesVersionNum)
        {
            List<Scheme> returnList = new List<Scheme>();
            // On any failure the result is an empty list with version 0.0. Callers treat anything
            // below 1.0 as needing a fall back to the default template.
            aSchemesVersionNum = new VersionNumber(0, 0);

            try
            {
                SchemeSerialiser deserialiser = new SchemeSerialiser(aPath);
                SchemeContainer deserialisedSchemes = deserialiser.DeserialiseSchemes();
                aSchemesVersionNum = deserialisedSchemes.FileVersion;

                foreach (SerialisableScheme lScheme in deserialisedSchemes.SerialisableSchemes)
                {
                    returnList.Add(SerialisableScheme.BuildScheme(lScheme));
                }
            }
            catch (Exception ex)
            {
                // A null container returned by the serialiser also ends up here, because reading
                // FileVersion from it throws.
                ErrorManager.Instance.FireError(MessageLevel.SeriousError, "Error deserialising schemes.", ex);
                returnList.Clear();
                aSchemesVersionNum.Major = 0;
                aSchemesVersionNum.Minor = 0;
            }

            return returnList;
        } // LoadSchemeFile()

         /// <summary>
        /// Method for serialising schemes.
        /// </summary>
        /// <param name="aPath">`Path to save serialised schemes.</param>
        private void SerialiseSchemes(string aPath)
        {
            // Live panel positions are copied into the active scheme before writing. Without an
            // active scheme this only raises a warning, and the save still goes ahead.
            UpdatePanelPositions();
            SchemeSerialiser lSerialiser = new SchemeSerialiser(aPath);
            // Every saved file is stamped with SchemesFileVersion, whatever version it was loaded
            // from.
            SchemeContainer lSchemeContainer = new SchemeContainer(new List<Scheme>(prSchemes), SchemesFileVersion);

            try
            {
                lSerialiser.SerialiseSchemes(lSchemeContainer);
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.FireError(MessageLevel.MinorError, "Failed to serialise schemes.", ex);
            }
        } // SerialiseSchemes()



        /// <summary>
        /// Method for upgrading schemes from 1.1 to 1.2.
        /// </summary>
        /// <param name="aPath">Path to saved scheme.</param>
        /// <param name="aSchemes">List of saved schemes.</param>
        private bool Upgrade1_1_to1_2(string aPath, List<Scheme> aSchemes)
        {
            // The in-memory schemes and their hotkeys are cleared, because the file is re-read and
            // re-added below.
            this.RemoveAllSchemes();

            XmlDocument lXmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            lXmlDocument.XmlResolver = null;
            lXmlDocument.Load(aPath);

            XmlNodeList lSchemeIteration = lXmlDocument.GetElementsByTagName("puName");

            // Each puName supplies the panel name for the wrapper added to the matching
            // puPanelDetails, in document order, so the two counts must be equal.
            if (lSchemeIteration.Count != aSchemes.Count)
            {
                ErrorManager.Instance.FireError(MessageLevel.SeriousError, "Failed to upgrade scheme from version 1.1 to 1.2 due to scheme count mismatch.", null);
                return false;
            }

            string lDocumentXML = lXmlDocument.InnerXml;
            int lCount = 0;
            int lXmlIndex = lDocumentXML.IndexOf("<puPanelDetails>");

            while (lXmlIndex > 0)
            {
                // 16 is the length of "<puPanelDetails>". The new wrapper element and its
                // puPanelName, the scheme name as escaped XML, are inserted directly after that
                // opening tag.
                lDocumentXML = lDocumentXML.Insert(lXmlIndex + 16, "<SerialisablePanelDetails><puPanelName>" + lSchemeIteration[lCount++].InnerXml + "</puPanelName>");

                // The wrapper is closed just before the matching end tag. The search then resumes
                // from that position for the next scheme.
                lXmlIndex = lDocumentXML.IndexOf("</puPanelDetails>", lXmlIndex);
                lDocumentXML = lDocumentXML.Insert(lXmlIndex, "</SerialisablePanelDetails>");
                lXmlIndex = lDocumentXML.IndexOf("<puPanelDetails>", lXmlIndex);
            }


            // This replaces every occurrence of this exact text, not only the file version
            // element.
            lDocumentXML = lDocumentXML.Replace("<Minor>1</Minor>", "<Minor>2</Minor>");

            // An existing CR5400 scheme body is replaced, from its puName up to its closing tag,
            // with the packaged resource. If there is no CR5400 scheme, the resource is appended
            // as a new scheme.
            int lCR5400Index = lDocumentXML.IndexOf("<puName>CR5400</puName>", StringComparison.InvariantCultureIgnoreCase);

            if (lCR5400Index > 0)
            {
                lDocumentXML = lDocumentXML.Remove(lCR5400Index, lDocumentXML.IndexOf("</SerialisableScheme>", lCR5400Index, StringComparison.InvariantCultureIgnoreCase) - lCR5400Index);
                lDocumentXML = lDocumentXML.Insert(lCR5400Index, Resources.CR5400Scheme);
            }
            else
            {
                lDocumentXML = lDocumentXML.Insert(lDocumentXML.IndexOf("</SerialisableSchemes>"), "<SerialisableScheme>" + Resources.CR5400Scheme + "</SerialisableScheme>");
            }

            // The edited text is re-parsed before saving, so malformed output throws here, before
            // the file is overwritten.
            lXmlDocument.LoadXml(lDocumentXML);
            lXmlDocument.Save(aPath);

            VersionNumber lSchemeVersion;

            // This reassigns the parameter only. The caller's list is not changed.
            aSchemes = LoadSchemeFile(aPath, out lSchemeVersion);

            foreach (Scheme scheme in aSchemes)
            {
                // AddScheme saves the file after each addition. The final SaveSchemes writes the
                // complete set.
                this.AddScheme(scheme);
            }
                           
            SaveSchemes();

            return true;
        }

        /// <summary>
        /// Method for upgrading schemes from 1.2 to 1.3.
        /// </summary>
        /// <param name="aPath">Path to saved scheme.</param>
        /// <param name="aSchemes">List of saved schemes.</param>
        private bool Upgrade1_2_to1_3(string aPath, List<Scheme> aSchemes)
        {
            this.RemoveAllSchemes();

            XmlDocument lXmlDocument = new XmlDocument();
            lXmlDocument.XmlResolver = null;
            lXmlDocument.Load(aPath);

            string lDocumentXML = lXmlDocument.InnerXml;

            // The UseVisibleForBarcode feature is added only inside the Barcodes scheme, that is,
            // between its puName and the next closing SerialisableScheme tag. An empty
            // puFeatureParams element is replaced with the full feature. An existing
            // puFeatureParams element gets the inner fragment inserted after its opening tag. If
            // the feature is already present, nothing changes.
            int lBarcodesIndex = lDocumentXML.IndexOf("<puName>Barcodes</puName>");
            int lBarcodesEndIndex = 0;
            int lBarcodesFeaturesIndex = 0;
            if (lBarcodesIndex > 0)
            {
                lBarcodesEndIndex = lDocumentXML.IndexOf("</SerialisableScheme>", lBarcodesIndex);
                lBarcodesFeaturesIndex = lDocumentXML.IndexOf("UseVisibleForBarcode", lBarcodesIndex);
                if (lBarcodesFeaturesIndex > lBarcodesIndex && lBarcodesFeaturesIndex < lBarcodesEndIndex)
                {
                    // Feature already exists.
                }
                else
                {
                    lBarcodesFeaturesIndex = lDocumentXML.IndexOf("<puFeatureParams />", lBarcodesIndex); // Check for featureless scheme

                    if (lBarcodesFeaturesIndex > lBarcodesIndex && lBarcodesFeaturesIndex < lBarcodesEndIndex)
                    {
                        lDocumentXML = lDocumentXML.Remove(lBarcodesFeaturesIndex, "<puFeatureParams />".Length);
                        lDocumentXML = lDocumentXML.Insert(lBarcodesFeaturesIndex, Resources.UseVisibleForBarcodeFeature);
                    }
                    else
                    {
                        lBarcodesFeaturesIndex = lDocumentXML.IndexOf("<puFeatureParams>", lBarcodesIndex); 
                        if (lBarcodesFeaturesIndex > lBarcodesIndex && lBarcodesFeaturesIndex < lBarcodesEndIndex)
                        {
                            lDocumentXML = lDocumentXML.Insert(lBarcodesFeaturesIndex + "<puFeatureParams>".Length, Resources.UseVisibleForBarcodeFeatureInner);
                        }
                        
                    }
                }
            }


            // This applies the same three-case feature insertion to the "AAMVA Licences" scheme.
            int lAamvaIndex = lDocumentXML.IndexOf("<puName>AAMVA Licences</puName>");
            int lAamvaEndIndex = 0;
            int lAamvaFeaturesIndex = 0;
            if (lAamvaIndex > 0)
            {
                lAamvaEndIndex = lDocumentXML.IndexOf("</SerialisableScheme>", lAamvaIndex);
                lAamvaFeaturesIndex = lDocumentXML.IndexOf("UseVisibleForBarcode", lAamvaIndex);
                if (lAamvaFeaturesIndex > lAamvaIndex && lAamvaFeaturesIndex < lAamvaEndIndex)
                {
                    // Feature already exists.
                }
                else
                {
                    lAamvaFeaturesIndex = lDocumentXML.IndexOf("<puFeatureParams />", lAamvaIndex);

                    if (lAamvaFeaturesIndex > lAamvaIndex && lAamvaFeaturesIndex < lAamvaEndIndex)
                    {
                        lDocumentXML = lDocumentXML.Remove(lAamvaFeaturesIndex, "<puFeatureParams />".Length);
                        lDocumentXML = lDocumentXML.Insert(lAamvaFeaturesIndex, Resources.UseVisibleForBarcodeFeature);
                    }
                    else
                    {
                        lAamvaFeaturesIndex = lDocumentXML.IndexOf("<puFeatureParams>", lAamvaIndex);
                        if (lAamvaFeaturesIndex > lAamvaIndex && lAamvaFeaturesIndex < lAamvaEndIndex)
                        {
                            lDocumentXML = lDocumentXML.Insert(lAamvaFeaturesIndex + "<puFeatureParams>".Length, Resources.UseVisibleForBarcodeFeatureInner);
                        }
                        
                    }
                }
            }



            // This bumps the minor version from 2 to 3, again by plain text replacement across the
            // whole document.
            lDocumentXML = lDocumentXML.Replace("<Minor>2</Minor>", "<Minor>3</Minor>");

            lXmlDocument.LoadXml(lDocumentXML);
            lXmlDocument.Save(aPath);

            VersionNumber lSchemeVersion;
            aSchemes = LoadSchemeFile(aPath, out lSchemeVersion);

            foreach (Scheme lScheme in aSchemes)
            {
                this.AddScheme(lScheme);
            }

            SaveSchemes();

            return true;
        }


        /// <summary>
        /// Method for deserialising schemes.
        /// </summary>
        /// <param name="aPath">Path to saved schemes.</param>
        private void DeserialiseSchemes(string aPath, bool aRevertToDefault)
        {
            // The packaged template in the reader's cfg directory is used when a revert is
            // requested or when the user file does not exist.
            if ((aRevertToDefault) || (!File.Exists(aPath)))
            {
                TORRADOR.Readers.FullPage.ReaderSettings lReaderSettings;
                TORRADOR.Readers.FullPage.Reader.GetSettings(out lReaderSettings);
                string lDefaultSchemes = Path.Combine(lReaderSettings.puCfgDir, "DefaultSchemes.xml");

                if (!File.Exists(lDefaultSchemes))
                {
                    if (aRevertToDefault)
                    {
                        ErrorManager.Instance.FireError(MessageLevel.MinorError, "Failed to revert to default schemes.", null);
                        return;
                    }
                    else
                    {
                        ErrorManager.Instance.FireError(MessageLevel.SeriousError, "Failed to load schemes, and additionally failed to revert to default schemes.", null);
                        return;
                    }
                }


                // Schemes are cleared only once the template is known to exist, so a missing
                // template leaves the current schemes in place.
                this.RemoveAllSchemes();
                
                VersionNumber lSchemeVersion;
                List<Scheme> lSchemes = LoadSchemeFile(lDefaultSchemes, out lSchemeVersion);

                // Template versions 1.0 and older are only reported and nothing is loaded; like an
                // unknown version they return before saving, so the user file is not overwritten.
                if (lSchemeVersion.CompareTo(new VersionNumber(1, 0)) < 0)
                {
                    ErrorManager.Instance.FireError(MessageLevel.MinorError, "The scheme template is from a beta release of this application.", null);
                    return;
                }
                else if ( lSchemeVersion.CompareTo(new VersionNumber(1, 0)) == 0)
                {
                    ErrorManager.Instance.FireError(MessageLevel.MinorError, "The scheme template is from a beta release of this application.", null);
                    return;
                }
                else if ( lSchemeVersion.CompareTo(new VersionNumber(1, 1)) == 0)
                {
                    // The upgrade methods read and rewrite aPath, the user file, so the template
                    // is copied there first; the template file itself stays as it is.
                    File.Copy(lDefaultSchemes, aPath, true);
                    bool lSuccess = Upgrade1_1_to1_2(aPath, lSchemes);
                    if (lSuccess)
                    {
                        Upgrade1_2_to1_3(aPath, lSchemes);
                    }
                }
                else if ( lSchemeVersion.CompareTo(new VersionNumber(1, 2)) == 0 )
                {
                    File.Copy(lDefaultSchemes, aPath, true);
                    Upgrade1_2_to1_3(aPath, lSchemes);
                }
                else if (lSchemeVersion.CompareTo(SchemesFileVersion) == 0)
                {
                    foreach (Scheme scheme in lSchemes)
                    {
                        AddScheme(scheme);
                    }
                }
                else
                {
                    // A template of unknown version returns before saving, so the user file is not
                    // overwritten.
                    ErrorManager.Instance.FireError(MessageLevel.SeriousError, "Failed to revert scheme to template because it has an unknown version.", null);
                    return;
                }

                this.SaveSchemes();

                return;
            }

            this.RemoveAllSchemes();

            // Deserialise Schemes...
            VersionNumber lPersistedSchemeVersion;
            List<Scheme> lPersistedSchemes = LoadSchemeFile(aPath, out lPersistedSchemeVersion);

            // Versions below 1.0, including the 0.0 reported after a load failure, fall back to
            // the template by recursing with a revert.
            if (lPersistedSchemeVersion.CompareTo(new VersionNumber(1, 0)) < 0)
            {
                DeserialiseSchemes(aPath, true);
                return;
            }

            // Compare schemes file version
            if (lPersistedSchemeVersion.CompareTo(new VersionNumber(1, 0)) == 0)
            {
                DeserialiseSchemes(aPath, true);
                return;
            }
            else if (lPersistedSchemeVersion.CompareTo(new VersionNumber(1, 1)) == 0)
            {
                if (Upgrade1_1_to1_2(aPath, lPersistedSchemes))
                {
                    Upgrade1_2_to1_3(aPath, lPersistedSchemes);
                }
                return;
            }
            else if (lPersistedSchemeVersion.CompareTo(new VersionNumber(1, 2)) == 0)
            {
                // The 1.2 case has no return, but nothing else runs after this branch.
                Upgrade1_2_to1_3(aPath, lPersistedSchemes);
            }
            else if (lPersistedSchemeVersion.CompareTo(SchemesFileVersion) == 0)
            {
                foreach (Scheme lPersistedScheme in lPersistedSchemes)
                {
                    AddScheme(lPersistedScheme);
                }

                this.SaveSchemes();
            }
            else if (lPersistedSchemeVersion.CompareTo(SchemesFileVersion) > 0)
            {
                ErrorManager.Instance.FireError(MessageLevel.SeriousError, "Failed to load scheme because it has an unknown version, the scheme file cannot be replaced.", null);
                return;
            }
        }
        #endregion
    }
}
