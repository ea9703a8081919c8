using System.Collections.Generic;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.Feature
{
    /// <summary>
    /// A struct to represent a queued activation event or deactivation event
    /// </summary>
    internal struct ActivationChange
    {
        /// <summary>
        /// Copying this struct copies only the list reference, so every copy shares the same
        /// feature params list.
        /// </summary>
        internal EnumContainer puFeatureID;
        internal DataEventCallback puDataEventHandler;
        internal List<EnumContainer> puFeatureParams;

        internal ActivationChange(EnumContainer aFeatureID, DataEventCallback aDataEventHandler, List<EnumContainer> aFeatureParams)
        {
            puFeatureID = aFeatureID;
            puDataEventHandler = aDataEventHandler;
            puFeatureParams = aFeatureParams;
        }
    }
}
