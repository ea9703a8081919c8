using System;
using System.Collections.Generic;

using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.Feature
{
    /// <summary>
    /// Contains a list of FeatureParam's that are ok to be turned on or off. 
    /// 
    /// For example: This object can be inherited by an EAC class that can present RPS, Sex, Eyes, etc. as 
    /// bits that can be switched on or off. Similarly a Font reader can turn on&off font weights.
    /// </summary>
    public class FeatureParams
    {
        /// <summary>
        /// Maps each accepted param to whether it is currently on.
        /// </summary>
        private Dictionary<EnumContainer, bool> prFeatureParams = new Dictionary<EnumContainer, bool>();

        /// <summary>
        /// Adding an existing param keeps its current on/off state.
        /// </summary>
        public void AddAcceptedParam(EnumContainer aFeatureParam, bool aUseDefaultValues) {
            if (!HasAcceptedParam(aFeatureParam)) {
                // Match the default value of the parameter.
                if (aUseDefaultValues)
                    prFeatureParams.Add(aFeatureParam, aFeatureParam.OnByDefault);
                else
                    prFeatureParams.Add(aFeatureParam, false);
            }
        }

        public void RemoveAcceptedParam(EnumContainer aFeatureParam) {
            if (HasAcceptedParam(aFeatureParam))
                prFeatureParams.Remove(aFeatureParam);
        }

        /// <summary>
        /// Linear scan using Equals, so a match follows EnumContainer equality and not key hashing
        /// alone.
        /// </summary>
        public bool HasAcceptedParam(EnumContainer aFeatureParam) {
            bool found = false;
            foreach (EnumContainer param in prFeatureParams.Keys) {
                if (aFeatureParam.Equals(param)) {
                    found = true;
                    break;
                }
            }
            return found;
        }

        public bool IsParamActive(EnumContainer aFeatureParam) {
            // Unknown params read as off instead of throwing.
            return HasAcceptedParam(aFeatureParam) && prFeatureParams[aFeatureParam];
        }

        /// <summary>
        /// Setting an unaccepted param is ignored rather than adding it.
        /// </summary>
        public void SetParamActive(EnumContainer aFeatureParam, bool aIsActive) {
            if (HasAcceptedParam(aFeatureParam))
                prFeatureParams[aFeatureParam] = aIsActive;
        }

        /// <summary>
        /// Params absent from aActiveParams are switched off; entries that are not accepted are
        /// ignored.
        /// </summary>
        public void SetActiveParams(List<EnumContainer> aActiveParams) {
            // Cannot iterate over the keys whilst modifying the dictionary - hence copy over and iterate over that instead.
            List<EnumContainer> keyCopy = new List<EnumContainer>(prFeatureParams.Keys);

            foreach (EnumContainer key in keyCopy)
                prFeatureParams[key] = aActiveParams.Contains(key);
        }

        public List<EnumContainer> GetActiveParams() {
            List<EnumContainer> activeParams = new List<EnumContainer>();

            foreach (EnumContainer key in prFeatureParams.Keys) {
                if (prFeatureParams[key])
                    activeParams.Add(key);
            }
            return activeParams;
        }

        /// <summary>
        /// Returns a copy, so callers cannot alter the accepted set through it.
        /// </summary>
        public List<EnumContainer> GetAcceptedParams() {
            return new List<EnumContainer>(prFeatureParams.Keys);
        }
    }
}
