using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using ReaderExpoCore.Source.Feature;
using ReaderExpoCore.Source.FloatingWindow;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.FloatingPanel
{
    /// <summary>
    /// Floating Panel Manager class for Floating Panel Manager
    /// </summary>
    public sealed class FloatingPanelManager
    {
        #region Private Area

        /// <summary>
        /// The list of panels that are active currently
        /// </summary>
        private List<EnumContainer> prActivePanels;
        /// <summary>
        /// the floatingWindow manager
        /// </summary>
        private FloatingWindowManager prWindowMgr;
        /// <summary>
        /// the list of panel IDs
        /// </summary>
        private List<EnumContainer> prPanelIDs;

        #endregion Private Area

        #region Public Area

        /// <summary>
        /// FloatingPanelManager class
        /// </summary>
        /// <param name="aWindowMgr">Floating Window Manager</param>
        public FloatingPanelManager(FloatingWindowManager aWindowMgr)
        {
            // prActivePanels is kept apart from the window manager's own active list, and the
            // dispatch methods below walk this list.
            this.prWindowMgr = aWindowMgr;
            this.prPanelIDs = new List<EnumContainer>();
            this.prActivePanels = new List<EnumContainer>();
        }

        /// <summary>
        /// ActivePanels property
        /// </summary>
        public List<EnumContainer> ActivePanels
        {
            get
            {
                // Returns the live list, so callers see and can change this manager's state.
                return this.prActivePanels;
            }
        }

        /// <summary>
        /// The DocFound event handler method
        /// </summary>
        public void OnDocFound()
        {
            // Handlers must not activate or deactivate panels, since changing prActivePanels
            // during this foreach throws InvalidOperationException. The same holds for the other
            // dispatch loops.
            foreach (EnumContainer lPanelID in this.prActivePanels)
            {
                // EnumContainer converts implicitly to the Int32 key the window manager uses. A
                // missing window gives null, which fails the is test, so removed IDs and non-panel
                // windows are skipped.
                if (this.prWindowMgr.GetFloatingWindow(lPanelID) is FloatingPanel)
                {
                    (this.prWindowMgr.GetFloatingWindow(lPanelID) as FloatingPanel).OnDocFound();
                }
            }
        }

        /// <summary>
        /// The DocumentDataStart event handler method
        /// </summary>
        public void OnStartOfDocumentData()
        {
            foreach (EnumContainer lPanelID in this.prActivePanels)
            {
                if (this.prWindowMgr.GetFloatingWindow(lPanelID) is FloatingPanel)
                {
                    (this.prWindowMgr.GetFloatingWindow(lPanelID) as FloatingPanel).OnStartOfDocumentData();
                }
            }
        }

        /// <summary>
        /// The DocumentDataComplete event handler method
        /// </summary>
        public void OnEndOfDocumentData()
        {
            foreach (EnumContainer lPanelID in this.prActivePanels)
            {
                if (this.prWindowMgr.GetFloatingWindow(lPanelID) is FloatingPanel)
                {
                    (this.prWindowMgr.GetFloatingWindow(lPanelID) as FloatingPanel).OnEndOfDocumentData();
                }
            }
        }

        /// <summary>
        /// The SwipeDataStart event handler method
        /// </summary>
        public void OnStartOfSwipeData()
        {
            foreach (EnumContainer lPanelID in this.prActivePanels)
            {
                if (this.prWindowMgr.GetFloatingWindow(lPanelID) is FloatingPanel)
                {
                    (this.prWindowMgr.GetFloatingWindow(lPanelID) as FloatingPanel).OnStartOfSwipeData();
                }
            }
        }

        /// <summary>
        /// The SwipeDataComplete event handler method
        /// </summary>
        public void OnEndOfSwipeData()
        {
            foreach (EnumContainer lPanelID in this.prActivePanels)
            {
                if (this.prWindowMgr.GetFloatingWindow(lPanelID) is FloatingPanel)
                {
                    (this.prWindowMgr.GetFloatingWindow(lPanelID) as FloatingPanel).OnEndOfSwipeData();
                }
            }
        }

        /// <summary>
        /// The UHFComplete event handler method
        /// </summary>
        public void OnUHFComplete()
        {
            foreach (EnumContainer lPanelID in this.prActivePanels)
            {
                if (this.prWindowMgr.GetFloatingWindow(lPanelID) is FloatingPanel)
                {
                    (this.prWindowMgr.GetFloatingWindow(lPanelID) as FloatingPanel).OnUHFComplete();
                }
            }
        }

        /// <summary>
        /// Adds aPanel to this manager.
        /// </summary>
        /// <param name="aPanel">The panel to add</param>
        public void AddPanel(FloatingPanel aPanel)
        {
            EnumContainer lPanelID = aPanel.PanelID;
            // A second panel with the same ID is ignored, and the first one added stays
            // registered.
            if (!this.prPanelIDs.Contains(lPanelID))
            {
                this.prPanelIDs.Add(lPanelID);
                this.prWindowMgr.AddFloatingWindow(aPanel);
            }
        }

        /// <summary>
        /// Removes the specified panel from the managers collection
        /// </summary>
        /// <param name="aUniqueID">the panel to remove</param>
        public void RemovePanel(EnumContainer aUniqueID)
        {
            // An active panel is deactivated first, so its feature subscriptions are dropped.
            if (this.prActivePanels.Contains(aUniqueID))
            {
                DeactivatePanel(aUniqueID);
            }
            if (this.prPanelIDs.Contains(aUniqueID))
            {
                this.prPanelIDs.Remove(aUniqueID);
            }
            // The window manager is told to remove the ID even when it was not in the ID list.
            this.prWindowMgr.RemoveFloatingWindow(aUniqueID);
        }

        /// <summary>
        /// Activates a panel
        /// </summary>
        /// <param name="aUniqueID">The panel to activate</param>
        /// <param name="aPanelPosition">location where to activate panel</param>
        /// <param name="aActiveParams">Active parameters to activate with panel</param>
        public void ActivatePanel(EnumContainer aUniqueID, Point aPanelPosition, List<EnumContainer> aActiveParams)
        {
            ActivatePanel(null, aUniqueID, aPanelPosition, aActiveParams);
        }

        /// <summary>
        /// Activates a panel
        /// </summary>
        /// <param name="panelName">The panel name to activate</param>
        /// <param name="aPanelPosition">location where to activate panel</param>
        /// <param name="aActiveParams">Active parameters to activate with panel</param>
        public void ActivatePanel(string panelName, EnumContainer aUniqueID, Point aPanelPosition, List<EnumContainer> aActiveParams)
        {
            Boolean success = true;

            // Ask the window manager if the panel exists; an already active panel is left as it is
            if (!success || this.prWindowMgr.HasFloatingWindow(aUniqueID) == false || this.prWindowMgr.GetFloatingWindow(aUniqueID) is FloatingPanel == false || this.prActivePanels.Contains(aUniqueID))
            {
                success = false;
            }

            // Attempt to enable the panel
            if (success)
            {
                // Location is set after this call but before the delayed activation shows the
                // panel, so the panel appears already in place.
                this.prWindowMgr.ActivateFloatingWindow(aUniqueID);
                this.prActivePanels.Add(aUniqueID);
                FloatingPanel lPanel = this.prWindowMgr.GetFloatingWindow(aUniqueID) as FloatingPanel;

                // Tell the panel to set itself visible at the right position
                lPanel.Location = aPanelPosition;

                foreach (EnumContainer lFeature in lPanel.RequiredFeatures)
                {
                    // Each required feature delivers its data to this panel's ReceiveDataEvent,
                    // and every feature gets the same active params.
                    CoreManager.Instance.FeatureManager.ActivateFeature(lFeature, lPanel.ReceiveDataEvent, aActiveParams);
                }
            }
        }

        /// <summary>
        /// Deactivates the specified panel
        /// </summary>
        /// <param name="aPanelID">the panel to remove</param>
        public void DeactivatePanel(EnumContainer aPanelID)
        {
            DeactivatePanel(null, aPanelID);
        }

        /// <summary>
        /// Deactivates the specified panel
        /// </summary>
        /// <param name="panelName">the panelname to remove</param>
        /// <param name="aPanelID">the panelID to remove</param>
        public void DeactivatePanel(string panelName, EnumContainer aPanelID)
        {
            Boolean success = true;

            // Ask the windows manager if the panel exists
            if (!success || this.prWindowMgr.HasFloatingWindow(aPanelID) == false || this.prWindowMgr.GetFloatingWindow(aPanelID) is FloatingPanel == false)
            {
                success = false;
            }

            if (success)
            {
                this.prWindowMgr.DeactivateFloatingWindow(aPanelID);
                this.prActivePanels.Remove(aPanelID);

                FloatingPanel lPanel = this.prWindowMgr.GetFloatingWindow(aPanelID) as FloatingPanel;
                // A new delegate for the same instance method compares equal to the one passed at
                // activation, so the handler given here matches it.
                foreach (EnumContainer lFeature in lPanel.RequiredFeatures)
                {
                    CoreManager.Instance.FeatureManager.DeactivateFeature(lFeature, lPanel.ReceiveDataEvent);
                }

                (this.prWindowMgr.GetFloatingWindow(aPanelID) as FloatingPanel).OnDeactivation();
            }
        }

        /// <summary>
        /// Deactivates All the panels
        /// </summary>
        public void DeactivateAllPanels()
        {
            // Works on a copy because DeactivatePanel removes IDs from prActivePanels, which would
            // break a foreach over the list itself.
            EnumContainer[] lPanelIDs = new EnumContainer[this.prActivePanels.Count];
            this.prActivePanels.CopyTo(lPanelIDs);

            foreach (EnumContainer lPanelID in lPanelIDs)
            {
                DeactivatePanel(lPanelID);
            }
        }

        /// <summary>
        /// Builds Panels based on their panel ID
        /// </summary>
        /// <param name="aEnumType">Enum Type for Panels</param>
        /// <returns>A list of panels</returns>
        public static List<FloatingPanel> BuildPanels(Type aEnumType)
        {
            // Enum types expose a field named value__ that holds the underlying value. It is
            // excluded so only the named constants are used.
            List<FloatingPanel> lPanels = new List<FloatingPanel>();

            // Get all enum members...
            foreach (MemberInfo lMember in aEnumType.GetMembers())
            {
                // Check the member info is a field and a valid enum
                if (lMember.MemberType == MemberTypes.Field
                    && lMember.Name != "value__")
                {
                    // Get the custom attributes for this member info
                    InstanceDataAttribute ldAttrib = null;
                    LocalisedStringRefAttribute lstrAttrib = null;
                    // A field needs both a LocalisedStringRefAttribute and an
                    // InstanceDataAttribute. They are matched by exact type, so subclasses of
                    // either attribute are not recognised, and the localised string itself is
                    // never read.
                    foreach (Object lAttrib in lMember.GetCustomAttributes(true))
                    {
                        if (lAttrib.GetType() == typeof(LocalisedStringRefAttribute))
                        {
                            lstrAttrib = (LocalisedStringRefAttribute)lAttrib;
                        }
                        else if (lAttrib.GetType() == typeof(InstanceDataAttribute))
                        {
                            ldAttrib = (InstanceDataAttribute)lAttrib;
                        }
                    }
                    // Check some parameters exist
                    if (ldAttrib != null && lstrAttrib != null)
                    {
                        // Create the panel
                        if (ldAttrib.InstanceData.IsSubclassOf(typeof(FloatingPanel)))
                        {
                            // The type must derive from FloatingPanel; FloatingPanel itself fails
                            // IsSubclassOf. It also needs a public parameterless constructor, or
                            // Activator throws MissingMethodException.
                            FloatingPanel lPanel = (FloatingPanel)Activator.CreateInstance(ldAttrib.InstanceData);
                            if (lPanel != null)
                            {
                                // Add the panel
                                lPanels.Add(lPanel);
                            }
                        }
                    }
                }
            }
            // The panels are only created here; none is added to a manager.
            return lPanels;
        }

        /// <summary>
        /// Builds Panels based on their panel ID
        /// </summary>
        /// <param name="aEnumType">Enum Type for Panels</param>
        /// <returns>a panel</returns>
        public static FloatingPanel BuildPanel(Type aEnumType, string panelName)
        {
            // Get all enum members...
            foreach (MemberInfo lMember in aEnumType.GetMembers())
            {
                //find the right member
                if (lMember.Name.Equals(panelName, StringComparison.InvariantCultureIgnoreCase) && lMember.MemberType == MemberTypes.Field && lMember.Name != "value__")
                {
                    // Get the custom attributes for this member info
                    InstanceDataAttribute ldAttrib = null;
                    LocalisedStringRefAttribute lstrAttrib = null;
                    foreach (Object lAttrib in lMember.GetCustomAttributes(true))
                    {
                        if (lAttrib.GetType() == typeof(LocalisedStringRefAttribute))
                        {
                            lstrAttrib = (LocalisedStringRefAttribute)lAttrib;
                        }
                        else if (lAttrib.GetType() == typeof(InstanceDataAttribute))
                        {
                            ldAttrib = (InstanceDataAttribute)lAttrib;
                        }
                    }
                    // Check some parameters exist
                    if (ldAttrib != null && lstrAttrib != null)
                    {
                        // Create the panel
                        if (ldAttrib.InstanceData.IsSubclassOf(typeof(FloatingPanel)))
                        {
                            // The name match ignores case, the first matching field wins, and each
                            // call creates a new instance.
                            return (FloatingPanel)Activator.CreateInstance(ldAttrib.InstanceData);
                        }
                    }
                }
            }
            // Returns null when no field matches, the match lacks either attribute, or its type is
            // not a panel.
            return null;
        }

        /// <summary>
        /// Gets a list of all the panel IDs
        /// </summary>
        /// <returns>all the panel IDs</returns>
        public List<EnumContainer> GetAllPanelIDs()
        {
            // Returns the live list, so changes made by a caller change this manager's registry.
            return this.prPanelIDs;
        }

        /// <summary>
        /// checks whether a panel exists
        /// </summary>
        /// <param name="aPanelID">the panel id</param>
        /// <returns>yes / no</returns>
        public bool HasPanel(EnumContainer aPanelID)
        {
            // Unlike GetPanel, a miss raises no warning.
            return prWindowMgr.HasFloatingWindow(aPanelID) && this.prWindowMgr.GetFloatingWindow(aPanelID) is FloatingPanel;
        }

        /// <summary>
        /// Gets a particular panel based of the PanelID
        /// </summary>
        /// <param name="aPanelID">the panel id</param>
        /// <returns>the found panel, or null</returns>
        public FloatingPanel GetPanel(EnumContainer aPanelID)
        {
            // Make sure the window exists, return back if not
            if (this.prWindowMgr.HasFloatingWindow(aPanelID) == false || (this.prWindowMgr.GetFloatingWindow(aPanelID) is FloatingPanel) == false)
            {
                // A miss is reported as a warning, and null is returned.
                ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Could not find panel {0}.", aPanelID), null);
                return null;
            }

            return this.prWindowMgr.GetFloatingWindow(aPanelID) as FloatingPanel;
        }

        #endregion Public Area
    }
}
