using System.Xml.Serialization;
using ReaderExpoCore.Source.Utils;
using ReaderExpoCore.Source.FloatingPanel;

namespace ReaderExpoCore.Source.Scheme.Serialiser
{
    /// <summary>
    /// A serialisable version of the FeatuareParamPair class.
    /// </summary>
    public struct SerialisableFeatureParamPair
    {
        /// <summary>
        /// The EnumContainer identifying the Feature.
        /// </summary>
        public SerialisableEnumContainer prFeatureID;

        /// <summary>
        /// The list of Active Params.
        /// </summary>
        public SerialisableEnumContainer[] prActiveParams;

        /// <summary>
        /// A constructor for the SerialiseableFeatureParamPair.
        /// </summary>
        /// <param name="aFeatureID">An EnumContainer identifying the Feature.</param>
        /// <param name="aActiveParams">A key value pair indicating the params for the feature.</param>
        public SerialisableFeatureParamPair(SerialisableEnumContainer aFeatureID, SerialisableEnumContainer[] aActiveParams)
        {
            // The fields are public so XmlSerializer writes them. The array is stored by
            // reference.
            prFeatureID = aFeatureID;
            prActiveParams = aActiveParams;
        }

        /// <summary>
        /// Builds a SerialisableFeatureParamPair from a FeatureParamPair.
        /// </summary>
        /// <param name="aFeatureParamPair">The FeatureParamPair from which the 
        /// SerialisableFeatureParamPair will be made.</param>
        /// <returns>The SerialisableFeatureParamPare.</returns>
        public static SerialisableFeatureParamPair BuildSerialisableFeatureParamPair(FeatureParamPair aFeatureParamPair)
        {
            SerialisableEnumContainer lSerialisableParam = SerialisableEnumContainer.BuildSerialisableEnumContainer(aFeatureParamPair.FeatureID);
            // The array is sized to the ActiveParams count and filled in the same order. An empty
            // list gives an empty array, not null.
            SerialisableEnumContainer[] lSerialisableActiveParams = new SerialisableEnumContainer[aFeatureParamPair.ActiveParams.Count];

            for (int i = 0; i < lSerialisableActiveParams.Length; ++i)
            {
                lSerialisableActiveParams[i] = SerialisableEnumContainer.BuildSerialisableEnumContainer(aFeatureParamPair.ActiveParams[i]);
            }
            return new SerialisableFeatureParamPair(lSerialisableParam, lSerialisableActiveParams);
        }
    }
}
