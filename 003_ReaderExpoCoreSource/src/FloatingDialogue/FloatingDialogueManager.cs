using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using ReaderExpoCore.Source.FloatingWindow;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.FloatingDialogue
{
    /// <summary>
    /// Creates, Manages and Destroys Floating Dialogues. Includes methods for setting the active
    /// Dialogue and centring floating dialogues on the container.
    /// </summary>
    public sealed class FloatingDialogueManager
    {
        private FloatingWindowManager prWindowMgr;
        private List<DialogueIDContainer> prActiveDialogues;

        /// <summary>
        /// Default constructor
        /// </summary>
        public FloatingDialogueManager(FloatingWindowManager aWindowMgr)
        {
            this.prWindowMgr = aWindowMgr;
            this.prActiveDialogues = new List<DialogueIDContainer>();
        }

        /// <summary>
        /// Adds a dialogue to the dialogue manager
        /// </summary>
        /// <param name="aDialogue">the dialogue to add</param>
        public void AddDialogue(FloatingDialogue aDialogue)
        {
            // The window manager replaces a window re-added with the same ID, but here a duplicate
            // is rejected with a warning and the first dialogue stays.
            if (prWindowMgr.HasFloatingWindow(aDialogue.UniqueID))
            {
                ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Could not add dialogue {0} because a dialogue already exists with this name.", aDialogue.UniqueID), null);
                return;
            }

            prWindowMgr.AddFloatingWindow(aDialogue);
        }


        /// <summary>
        /// Removes a dialogue from the dialogue manager
        /// </summary>
        /// <param name="aUniqueID">the dialogue to remove</param>
        public void RemoveDialogue(DialogueIDContainer aUniqueID)
        {
            // Ask the window manager if the dialogue exists
            if (prWindowMgr.HasFloatingWindow(aUniqueID) == false)
            {
                ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Could not remove dialogue '{0}' because no dialogue of that name could be found.", aUniqueID), null);
                return;
            }

            // Deactivated first so the ID does not stay in the active dialogue list after the
            // window is gone.
            DeactivateDialogue(aUniqueID);

            prWindowMgr.RemoveFloatingWindow(aUniqueID);
        }

        /// <summary>
        /// Selects a dialogue
        /// </summary>
        /// <param name="aUniqueID">the dialogue to find</param>
        /// <returns>the dialogue found</returns>
        public FloatingDialogue GetDialogue(DialogueIDContainer aUniqueID)
        {
            // Make sure the window exists, return back if not
            if (prWindowMgr.HasFloatingWindow(aUniqueID) == false || (prWindowMgr.GetFloatingWindow(aUniqueID) is FloatingDialogue) == false)
            {
                ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Could not find dialogue {0}.", aUniqueID), null);
                return null;
            }

            return prWindowMgr.GetFloatingWindow(aUniqueID) as FloatingDialogue;
        }

        /// <summary>
        /// Checks whether a dialogue exists
        /// </summary>
        /// <param name="aUniqueID">the dialogue to find</param>
        /// <returns>true if the dialogue exists</returns>
        public bool HasDialogue(DialogueIDContainer aUniqueID)
        {
            // True for any registered window with this ID, dialogue or not; GetDialogue also
            // checks the type.
            return prWindowMgr.HasFloatingWindow(aUniqueID);
        }

        /// <summary>
        /// Builds dialogues from their dialogue IDs
        /// </summary>
        /// <param name="aEnumType">The enum type to use</param>
        public void BuildDialogues(Type aEnumType)
        {
            foreach (MemberInfo lMember in aEnumType.GetMembers())
            {
                if (lMember.MemberType == MemberTypes.Field && lMember.Name != "value__")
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
                        // Create the dialogue
                        if (ldAttrib.InstanceData.IsSubclassOf(typeof(FloatingDialogue)))
                        {
                            // Each built dialogue is registered at once. A dialogue whose ID is
                            // already registered only produces the AddDialogue warning.
                            FloatingDialogue lDialogue = (FloatingDialogue)Activator.CreateInstance(ldAttrib.InstanceData);
                            if (lDialogue != null)
                            {
                                // Add the dialogue
                                AddDialogue(lDialogue);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the target dialogue active
        /// </summary>
        /// <param name="aUniqueID">the dialogue to set to visible</param>
        public void ActivateDialogue(DialogueIDContainer aUniqueID)
        {
            // If the dialogue doesn't exist, abort now
            if (prWindowMgr.HasFloatingWindow(aUniqueID) == false || prActiveDialogues.Contains(aUniqueID) == true)
            {
                // An unknown ID and a dialogue that is already shown both end here with a warning.
                ErrorManager.Instance.FireError(MessageLevel.Warning, String.Format("Could not show dialogue {0}.", aUniqueID), null);
                return;
            }

            // The dialogue exists and is not already active, add it to the active list and ensure the newly added dialogue is
            // visible.
            prActiveDialogues.Add(aUniqueID);

            // Centring right after this call happens before the delayed activation makes the
            // dialogue visible, so it first appears centred.
            prWindowMgr.ActivateFloatingWindow(aUniqueID);

            // Centre the dialogue on the screen
            CentreDialogue(aUniqueID);
        }

        /// <summary>
        /// Sets the target dialogue deactive
        /// </summary>
        /// <param name="aUniqueID">the dialogue to set to invisible</param>
        public void DeactivateDialogue(DialogueIDContainer aUniqueID)
        {
            Boolean success = true;
            if (success)
            {
                // A missing or inactive dialogue ends the method silently, unlike the other
                // methods here.
                success = prWindowMgr.HasFloatingWindow(aUniqueID.IntegerValue);
            }

            if (success)
            {
                success = prActiveDialogues.Contains(aUniqueID);
            }

            if (success)
            {
                // The dialogue exists and is indeed active, hide it now..
                prWindowMgr.GetFloatingWindow(aUniqueID).OnDeactivation();
                // Removed from the list before the window manager deactivates it.
                this.prActiveDialogues.Remove(aUniqueID);
                prWindowMgr.DeactivateFloatingWindow(aUniqueID);
            }
        }

        /// <summary>
        /// Sets all active dialogues deactive
        /// </summary>
        public void DeactivateAllDialogues()
        {
            // Copied because DeactivateDialogue removes entries from prActiveDialogues while this
            // loop runs.
            DialogueIDContainer[] lDialogues = new DialogueIDContainer[this.prActiveDialogues.Count];
            this.prActiveDialogues.CopyTo(lDialogues);

            foreach (DialogueIDContainer lDialogue in lDialogues)
            {
                DeactivateDialogue(lDialogue);
            }
        }

        private void CentreDialogue(DialogueIDContainer aUniqueID)
        {
            if (prWindowMgr.HasFloatingWindow(aUniqueID))
            {
                FloatingWindow.FloatingWindow lWindow = prWindowMgr.GetFloatingWindow(aUniqueID);
                // An 800x600 container and a 300x200 dialogue give (250, 200). There is no clamp
                // here, so a 300-wide dialogue in a 200-wide container gets x = -50, until a
                // container resize moves it through OnContainerResize.
                lWindow.Location = new Point((prWindowMgr.ContainerPanel.Width - lWindow.Width) / 2,
                                            (prWindowMgr.ContainerPanel.Height - lWindow.Height) / 2);
            }
        }
    }
}
