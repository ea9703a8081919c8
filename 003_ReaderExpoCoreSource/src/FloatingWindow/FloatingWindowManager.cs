using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows.Forms;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.FloatingWindow
{
    /// <summary>
    /// The Floating Window Manager class ensures that only one floating window has focus. For all purposes
    /// (mouse events, redraws etc), this is the window that should receive events.
    /// </summary>
    public sealed class FloatingWindowManager
    {
        /// <summary>
        /// All three collections are keyed by the window's UniqueID. Every ID in the active list is
        /// also in prWindows, and it appears there at most once because activation skips IDs
        /// already present.
        /// </summary>
        private Dictionary<Int32, FloatingWindow> prWindows; // The collection of all windows managed
        private Dictionary<Int32, ZOrderPriority> prZOrderPriority; // The Z priority of each managed window
        private List<Int32> prActiveWindows; // The collection of currently active windows

        private Panel prContainerPanel; // The 'screen'

        /// <summary>
        /// The control we use to avoid cross-thread exceptions
        /// </summary>
        private Control prThreadHelper;

        /// <summary>
        /// Main Constructor
        /// </summary>
        public FloatingWindowManager(Panel aContainerPanel)
        {
            this.prContainerPanel = aContainerPanel;

            this.prWindows = new Dictionary<Int32, FloatingWindow>();
            this.prActiveWindows = new List<Int32>();
            this.prZOrderPriority = new Dictionary<Int32, ZOrderPriority>();

            // Add this so we can resize the windows when the container panel resizes
            this.prContainerPanel.Resize += new EventHandler(ContainerPanel_Resize);

            // The helper gets its handle here, so Invoke runs work on the thread that constructs
            // this manager. That must be the thread that owns the windows. Without a handle,
            // InvokeRequired would return false and the timer thread would touch the windows
            // directly.
            this.prThreadHelper = new Control();
            this.prThreadHelper.CreateControl();
        }

        /// <summary>
        /// The panel this manager does Z Ordering on
        /// </summary>
        public Panel ContainerPanel
        {
            get { return this.prContainerPanel; }
            set { this.prContainerPanel = value; }
        }
        /// <summary>
        /// Add the specified floating window to this manager with Normal Z Priority
        /// </summary>
        /// <param name="aControl">the float window to add.</param>
        public void AddFloatingWindow(FloatingWindow aControl)
        {
            // Make sure we are not already here; an active window of this ID leaves the container
            this.DeactivateFloatingWindow(aControl.UniqueID);

            this.prWindows.Remove(aControl.UniqueID);

            // Adding an ID that is already registered replaces the window and resets its Z
            // priority to Normal.
            this.prZOrderPriority[aControl.UniqueID] = ZOrderPriority.Normal;

            this.prWindows[aControl.UniqueID] = aControl;
        }

        /// <summary>
        /// Add the specified floating window to this manager
        /// </summary>
        /// <param name="aWindow">the float window to add.</param>
        /// <param name="aZOrderPriority">the Z Priority of the window</param>
        public void AddFloatingWindow(FloatingWindow aWindow, ZOrderPriority aZOrderPriority)
        {
            // Make sure we are not already here; an active window of this ID leaves the container
            this.DeactivateFloatingWindow(aWindow.UniqueID);

            this.prWindows.Remove(aWindow.UniqueID);

            // Re-adding an ID replaces the stored priority with the one given here.
            this.prZOrderPriority[aWindow.UniqueID] = aZOrderPriority;

            this.prWindows[aWindow.UniqueID] = aWindow;
        }

        /// <summary>
        /// Remove the specified floating window from this manager
        /// </summary>
        /// <param name="aUniqueID">The window to remove.</param>
        public void RemoveFloatingWindow(Int32 aUniqueID)
        {
            // Removing an unknown ID does nothing, because each Remove ignores a missing key. An
            // active window is deactivated first, so it leaves the container panel.
            this.DeactivateFloatingWindow(aUniqueID);
            this.prActiveWindows.Remove(aUniqueID);
            this.prWindows.Remove(aUniqueID);
            this.prZOrderPriority.Remove(aUniqueID);
        }

        /// <summary>
        /// Activates the specified floating window
        /// </summary>
        /// <param name="aUniqueID">the floating window to activate.</param>
        public void ActivateFloatingWindow(Int32 aUniqueID)
        {
            // Unknown IDs and IDs that are already active are ignored. Repeated calls therefore
            // never add the window to the container twice or start a second timer.
            if (this.prWindows.ContainsKey(aUniqueID) && !this.prActiveWindows.Contains(aUniqueID))
            {
                this.prActiveWindows.Add(aUniqueID);
                this.prContainerPanel.Controls.Add(this.prWindows[aUniqueID]);

                // Clear content
                this.prWindows[aUniqueID].ClearContent();

                // Bring it to the front, still hidden
                this.prWindows[aUniqueID].BringToFront();
                // The window stays hidden until the timer fires, so it is laid out and buffered
                // before it is first shown.
                this.prWindows[aUniqueID].Visible = false;

                // Create the offscreen buffer
                this.prWindows[aUniqueID].CreateBackBuffer();
                this.prWindows[aUniqueID].Refresh();

                // Start a timer to draw the window
                WindowTimer activationTimer = new WindowTimer(aUniqueID);
                activationTimer.Interval = 10d;
                // The handler is attached before the timer starts, so an early Elapsed is not lost.
                activationTimer.Elapsed += new ElapsedEventHandler(DoActivationHelper);
                activationTimer.Enabled = true;
                // Single shot: the timer fires once, and DoActivation also disables it.
                activationTimer.AutoReset = false;

                GC.KeepAlive(activationTimer);
            }
        }

        /// <summary>
        /// This method allows us to put the activation of the windows onto the correct thread.  This is
        /// to cope with the fact that the thread used by the timer for callbacks is not the one that all of
        /// the windows were created on.
        /// </summary>
        private void DoActivationHelper(object aSender, ElapsedEventArgs aEventArgs)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the call is moved to
            // the thread that owns the helper control. Invoke blocks the timer thread until
            // DoActivation returns.
            if (prThreadHelper.InvokeRequired)
            {
                ElapsedEventHandler lDelegate = new ElapsedEventHandler(DoActivation);

                object[] lArgs = new object[2];
                lArgs[0] = aSender;
                lArgs[1] = aEventArgs;

                this.prThreadHelper.Invoke(lDelegate, lArgs);
            }
            else
            {
                this.DoActivation(aSender, aEventArgs);
            }
        }

        /// <summary>
        /// Actual window activation
        /// </summary>
        private void DoActivation(object aSender, ElapsedEventArgs aEventArgs)
        {
            // The sender is the WindowTimer that carries the window ID; any other sender is
            // ignored.
            if (aSender is WindowTimer)
            {
                WindowTimer timer = aSender as WindowTimer;

                timer.Enabled = false;
                Boolean success = true;

                // A window removed during the delay is skipped.
                if (this.prWindows.ContainsKey(timer.UniqueID))
                {
                    try
                    {
                        // Ask the window how it would like to show itself
                        this.prWindows[timer.UniqueID].OnActivation();
                    }
                    catch (Exception err)
                    {
                        // If OnActivation throws, the error is reported and the window stays
                        // hidden, but it remains in the active list and among the container's
                        // controls.
                        ErrorManager.Instance.FireError(MessageLevel.SeriousError, "Failed to activate window " + this.prWindows[timer.UniqueID].Name, err);
                        success = false;
                    }

                    if (success)
                    {
                        // Make it visible
                        this.prWindows[timer.UniqueID].Visible = true;

                        // Create the offscreen buffer
                        this.prWindows[timer.UniqueID].CreateBackBuffer();
                        this.prWindows[timer.UniqueID].Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Deactivates the specified floating window
        /// </summary>
        /// <param name="aUniqueID">the floating window to deactivate.</param>
        public void DeactivateFloatingWindow(Int32 aUniqueID)
        {
            // Only registered, active windows are deactivated; other IDs are ignored.
            if (this.prWindows.ContainsKey(aUniqueID) && this.prActiveWindows.Contains(aUniqueID))
            {
                this.prActiveWindows.Remove(aUniqueID);
                // The window leaves the container before OnDeactivation runs.
                this.prContainerPanel.Controls.Remove(this.prWindows[aUniqueID]);

                this.prWindows[aUniqueID].OnDeactivation();

                // Make it invisible
                this.prWindows[aUniqueID].Visible = false;
            }
        }

        /// <summary>
        /// Deactivates all floating windows.
        /// </summary>
        public void DeactivateAllFloatingWindows()
        {
            // Works on a copy because DeactivateFloatingWindow removes IDs from prActiveWindows.
            foreach (Int32 lUniqueID in this.prActiveWindows.ToArray())
            {
                DeactivateFloatingWindow(lUniqueID);
            }
        }

        /// <summary>
        /// Gets a floating window
        /// </summary>
        /// <param name="aUniqueID">the floating window to search for.</param>
        /// <returns>the window, null if not found</returns>
        public FloatingWindow GetFloatingWindow(Int32 aUniqueID)
        {
            // Make sure the window exists, return back if not
            if (!HasFloatingWindow(aUniqueID))
            {
                // Returns null for an ID that was never added or has been removed.
                return null;
            }

            return this.prWindows[aUniqueID];
        }

        /// <summary>
        /// Returns whether a window exists
        /// </summary>
        /// <param name="aUniqueID">the floating window to search for.</param>
        /// <returns>bool indicating if the window exists in this manager</returns>
        public bool HasFloatingWindow(Int32 aUniqueID)
        {
            return this.prWindows.ContainsKey(aUniqueID);
        }

        /// <summary>
        /// Resize algorithm
        /// </summary>
        private void ContainerPanel_Resize(object sender, EventArgs e)
        {
            // Only active windows hear of the resize. OnContainerResize must not activate or
            // deactivate windows, since changing the list during this foreach throws
            // InvalidOperationException.
            foreach (Int32 lUniqueID in this.prActiveWindows)
            {
                this.prWindows[lUniqueID].OnContainerResize(this.prContainerPanel);
            }
        }
    }

    /// <summary>
    /// Helper class to control window activation
    /// </summary>
    internal class WindowTimer : System.Timers.Timer
    {
        /// <summary>
        /// Carries the window ID so the shared Elapsed handler knows which window to show.
        /// </summary>
        private Int32 prUniqueID;

        internal WindowTimer(Int32 aUniqueID)
        {
            this.UniqueID = aUniqueID;
        }

        internal Int32 UniqueID
        {
            get { return this.prUniqueID; }
            set { this.prUniqueID = value; }
        }
    }
}
