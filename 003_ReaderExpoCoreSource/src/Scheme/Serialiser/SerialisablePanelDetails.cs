/*
 * Converts PanelDetails to and from a flat struct holding a name and three public arrays: one for
 * panel IDs, one for positions and one for sizes. BuildSerialisablePanelDetails copies the lists
 * into new arrays and turns each ID into a SerialisableEnumContainer. BuildPanelDetails reverses
 * this and wraps the arrays in new lists. The three arrays are converted independently, so nothing
 * here checks that their lengths match.
 */
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.Scheme.Serialiser
{
    public struct SerialisablePanelDetails
    {
		public string puPanelName;

		public SerialisableEnumContainer[] puPanelIDs;

		public Point[] puPanelPositions;

		public Size[] puPanelSizes;

		public SerialisablePanelDetails(string aPanelName, SerialisableEnumContainer[] aPanelIDs, Point[] aPanelPositions, Size[] aPanelSizes)
        {
            puPanelName = aPanelName;
            puPanelIDs = aPanelIDs;
            puPanelPositions = aPanelPositions;
			puPanelSizes = aPanelSizes;
        }

				/// <summary>
		/// Method to build an instance of this class to serialise for a particular panel details.
		/// </summary>
		/// <param name="aPanelDetails">The panel details</param>
		/// <returns>The serialisable version</returns>
        public static SerialisablePanelDetails BuildSerialisablePanelDetails(PanelDetails aPanelDetails)
        {
            // The array is sized from PanelIDs.Count and filled index by index, so ids keeps the
            // source order.
            SerialisableEnumContainer[] ids = new SerialisableEnumContainer[aPanelDetails.PanelIDs.Count];
            for (int i = 0; i < aPanelDetails.PanelIDs.Count; i++)
            {
                ids[i] = SerialisableEnumContainer.BuildSerialisableEnumContainer(aPanelDetails.PanelIDs[i]);
            }

			Point[] positions = new Point[aPanelDetails.PanelPositions.Count];
			// CopyTo copies the elements into this new array, so later changes to the PanelDetails
			// list do not reach the serialisable copy.
			aPanelDetails.PanelPositions.CopyTo(positions);

			Size[] sizes = new Size[aPanelDetails.PanelSizes.Count];
			aPanelDetails.PanelSizes.CopyTo(sizes);

			return new SerialisablePanelDetails(aPanelDetails.PanelName, ids, positions, sizes);
        }

		/// <summary>
		/// Method to build an instance of PanelDetails from a serialisable panel details
		/// </summary>
		/// <param name="aSerialisablePanelDetails">The serialisable panel details</param>
		/// <returns>The PanelDetails that it describes</returns>
        public static PanelDetails BuildPanelDetails(SerialisablePanelDetails aSerialisablePanelDetails)
        {
            SerialisableEnumContainer[] ids = aSerialisablePanelDetails.puPanelIDs;
            EnumContainer[] panelIDs = new EnumContainer[ids.Length];

            for (int i = 0; i < ids.Length; i++)
            {
                EnumContainer converted = SerialisableEnumContainer.BuildEnumContainer(ids[i]);
                // A new EnumContainer is built from the converted container's type string, enum
                // value and integer value, instead of storing the converted container itself.
                panelIDs[i] = new EnumContainer(converted.EnumTypeString, converted.EnumValue, converted.IntegerValue);
            }

            // Each new List is filled from its array's contents, so the returned PanelDetails
            // shares no list storage with this struct.
            return new PanelDetails(aSerialisablePanelDetails.puPanelName, new List<EnumContainer>(panelIDs), new List<Point>(aSerialisablePanelDetails.puPanelPositions), new List<Size>(aSerialisablePanelDetails.puPanelSizes));
        }
    }
}
