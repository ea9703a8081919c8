using System.Collections.Generic;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.FloatingPanel
{
    /// <summary>
    /// Class that represents a feature pair usuall for reducing code
    /// </summary>
    public class FeatureParamPair
    {
        private EnumContainer prFeatureID;
        private List<EnumContainer> prActiveParams;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="aFeatureID">the feature id</param>
        /// <param name="aActiveParams">the active params</param>
        public FeatureParamPair(EnumContainer aFeatureID, EnumContainer[] aActiveParams)
        {
            this.prFeatureID = aFeatureID;
            // The array is copied into a new list, so later changes to the array are not seen. A
            // null array throws ArgumentNullException.
            this.prActiveParams = new List<EnumContainer>(aActiveParams);
        }

        public EnumContainer FeatureID
        {
            get { return this.prFeatureID; }
        }

        /// <summary>
        /// Holds list of active params
        /// </summary>
        public List<EnumContainer> ActiveParams
        {
            // Returns the stored list itself, so callers share it.
            get { return this.prActiveParams; }
        }
    }
}
