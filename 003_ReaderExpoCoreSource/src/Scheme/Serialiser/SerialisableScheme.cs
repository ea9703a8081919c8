using System.Xml.Serialization;
using System.ComponentModel;
using TORRADOR.Readers;
using System.Collections.Generic;

using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.Scheme.Serialiser
{
    /// <summary>
    /// Plain data form of a scheme. Arrays stand in for lists so the XML serialiser can handle each
    /// field.
    /// </summary>
    public struct SerialisableScheme
    {
		/// <summary>
		/// The name of the scheme
		/// </summary>
        public string puName;

		/// <summary>
		/// The desription for the scheme
		/// </summary>
        public string puDescription;

		/// <summary>
		/// The panels that are created for the scheme
		/// </summary>
        public SerialisablePanelDetails[] puPanelDetails;

		/// <summary>
		/// The hotkey for the scheme
		/// </summary>
        public SerialisableKey puHotkey;

		/// <summary>
		/// The serialisable enum containers for the params used in ths scheme
		/// </summary>
        public SerialisableEnumContainer[] puFeatureParams;

		/// <summary>
		/// The active plugins that are originally used with this scheme
		/// </summary>
        public string[] puActivePlugins;

        /// <summary>
        /// Constructor for a serialisable scheme
        /// </summary>
        /// <param name="aName">The name</param>
        /// <param name="aDescription">THe decription</param>
        /// <param name="aPanelDetails">The panel details</param>
        /// <param name="aKey">The hotkey</param>
        /// <param name="aFeatureParams">The feature params that are used in this scheme</param>
        /// <param name="aActivePlugins">The active plugins for the scheme</param>
        public SerialisableScheme(string aName,
                                  string aDescription,
                                  SerialisablePanelDetails[] aPanelDetails,
                                  SerialisableKey aKey,
                                  SerialisableEnumContainer[] aFeatureParams,
                                  string[] aActivePlugins)
        {
            puName = aName;
            puDescription = aDescription;
            puPanelDetails = aPanelDetails;
            puHotkey = aKey;
            puFeatureParams = aFeatureParams;
            puActivePlugins = aActivePlugins;
        }

        /// <summary>
        /// Method to build a serialisable scheme object from an existing cop scheme
        /// </summary>
        /// <param name="aScheme">The existing cop scheme</param>
        /// <returns>The serialisable scheme representing it</returns>
        public static SerialisableScheme BuildSerialisableScheme(Scheme aScheme)
        {
            // Only the active feature params are saved; inactive ones are dropped and come back
            // absent on load.
            List<EnumContainer> activeParams = aScheme.FeatureParams.GetActiveParams();

            SerialisableEnumContainer[] featureParams = new SerialisableEnumContainer[activeParams.Count];
            for (int j = 0; j < activeParams.Count; j++)
            {
                featureParams[j] = SerialisableEnumContainer.BuildSerialisableEnumContainer(activeParams[j]);
            }

            SerialisablePanelDetails[] detailsArray = new SerialisablePanelDetails[aScheme.PanelDetails.Count];
            for (int i = 0; i < aScheme.PanelDetails.Count; i++)
            {
                detailsArray[i] = SerialisablePanelDetails.BuildSerialisablePanelDetails(aScheme.PanelDetails[i]);
            }
            // The plugin list is copied to an array, so later changes to the scheme's plugins do
            // not reach the saved form.
            return new SerialisableScheme(aScheme.Name, aScheme.Description, detailsArray, SerialisableKey.BuildSerialisableKey(aScheme.Hotkey), featureParams, aScheme.ActivePlugins.ToArray());
        }

		/// <summary>
		/// Method to build a COP scheme from a serialisable one
		/// </summary>
		/// <param name="aSerialisableScheme">The serialisable scheme</param>
		/// <returns>A COP scheme that the serialisable scheme represents</returns>
        public static Scheme BuildScheme(SerialisableScheme aSerialisableScheme)
        {
            // A missing params element gives a null array, which turns into an empty list instead
            // of an error.
            List<EnumContainer> params_ = new List<EnumContainer>();
            if (aSerialisableScheme.puFeatureParams != null)
            {
                for (int i = 0; i < aSerialisableScheme.puFeatureParams.Length; i++)
                {
                    EnumContainer container = SerialisableEnumContainer.BuildEnumContainer(aSerialisableScheme.puFeatureParams[i]);
                    // Duplicate params in the file are kept once, in first-seen order. Equality is
                    // decided by EnumContainer, so two entries that differ only in ways it ignores
                    // collapse into one.
                    if (!params_.Contains(container))
                    {
                        params_.Add(container);
                    }
                }
            }
            List<string> plugins = new List<string>();
            // A missing plugins element leaves an empty list rather than null.
            if (aSerialisableScheme.puActivePlugins != null)
            {
                plugins.AddRange(aSerialisableScheme.puActivePlugins);
            }
            List<PanelDetails> details = new List<PanelDetails>();
            // A missing panels element yields a scheme with no panels.
            if (aSerialisableScheme.puPanelDetails != null)
            {
                foreach (SerialisablePanelDetails panel in aSerialisableScheme.puPanelDetails)
                {
                    details.Add(SerialisablePanelDetails.BuildPanelDetails(panel));
                }
            }
            // The name, description and hotkey are passed through unchecked, so a null name or
            // description in the file stays null.
            return new Scheme(aSerialisableScheme.puName, aSerialisableScheme.puDescription, details, SerialisableKey.BuildKey(aSerialisableScheme.puHotkey), params_, plugins, false);
        }
    }
}
