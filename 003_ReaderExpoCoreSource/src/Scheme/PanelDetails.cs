using System.Collections.Generic;
using System.Drawing;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.Scheme
{
    /// <summary>
    /// Represents the panel objects of a scheme.
    /// </summary>
    public sealed class PanelDetails
    {
        private string prPanelName;
        private List<EnumContainer> prPanelIDs;
        private List<Point> prPanelPositions;
        private List<Size> prPanelSizes;

        /// <summary>
        /// Initialising constructor.
        /// </summary>
        /// <param name="aPanelName"></param>
        /// <param name="aPanelIDs"></param>
        /// <param name="aPanelPositions"></param>
        /// <param name="aPanelSizes"></param>
        public PanelDetails(string aPanelName, List<EnumContainer> aPanelIDs, List<Point> aPanelPositions, List<Size> aPanelSizes)
        {
            // The three lists are index-aligned, one entry per sub window, so they must keep the
            // same length and order.
            prPanelName = aPanelName;
            prPanelIDs = aPanelIDs;
            prPanelPositions = aPanelPositions;
            prPanelSizes = aPanelSizes;
        }

        /// <summary>
        /// Basic constructor.
        /// </summary>
        public PanelDetails()
        {
            prPanelName = string.Empty;
            prPanelIDs = new List<EnumContainer>();
            prPanelPositions = new List<Point>();
            prPanelSizes = new List<Size>();
        }

        /// <summary>
        /// Holds the name of the panel - not used at present however.
        /// </summary>
        public string PanelName
        {
            get { return prPanelName; }
            set { prPanelName = value; }
        }

        /// <summary>
        /// List of <see cref="EnumContainer"/> items which correspond to IDs of sub windows.
        /// </summary>
        public List<EnumContainer> PanelIDs
        {
            get { return prPanelIDs; }
            set { prPanelIDs = value; }
        }

        /// <summary>
        /// List of <see cref="Point"/> types, positions of sub windows.
        /// </summary>
        public List<Point> PanelPositions
        {
            get { return prPanelPositions; }
            set { prPanelPositions = value; }
        }

        /// <summary>
        /// List of <see cref="Size"/> types, sizes of sub windows.
        /// </summary>
        public List<Size> PanelSizes
        {
            get { return prPanelSizes; }
            set { prPanelSizes = value; }
        }
    }
}
