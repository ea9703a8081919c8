using System;
using System.Collections.Generic;
using System.Reflection;

using ReaderExpoCore.Source.Reader;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.Feature {
    /// <summary>
    /// Holds all the Features in the system.
    /// 
    /// Each Feature is stored with a client count, which counts the number of
    /// handlers subscribed to the event.
    /// </summary>
    public sealed class FeatureManager {
        /// <summary>
        /// Keyed by feature ID, so at most one feature per ID.
        /// </summary>
        private Dictionary<EnumContainer, Feature> prFeatures;

        public FeatureManager() {
            prFeatures = new Dictionary<EnumContainer, Feature>();
        }

        public Feature GetFeature(EnumContainer aUniqueID) {
            if (!prFeatures.ContainsKey(aUniqueID)) {
                // A missing ID warns and returns null rather than throwing; callers must check.
                ErrorManager.Instance.FireError(MessageLevel.Warning, string.Format("Could not find feature {0}.", aUniqueID), null);
                return null;
            } else
                return prFeatures[aUniqueID];
        }

        public bool HasFeature(EnumContainer aID) {
            return prFeatures.ContainsKey(aID);
        }

        public void AddFeature(Feature aFeature) {
            if (prFeatures.ContainsKey(aFeature.FeatureID))
                ErrorManager.Instance.FireError(MessageLevel.Warning, string.Format("Feature '{0}' cannot be added because it already exists.", aFeature.FeatureID), null);
            else
                prFeatures[aFeature.FeatureID] = aFeature;
        }

        public void RemoveFeature(Feature aFeature) {
            if (!prFeatures.ContainsKey(aFeature.FeatureID))
                ErrorManager.Instance.FireError(MessageLevel.Warning, string.Format("The feature '{0}' does not exist and so cannot be removed.", aFeature.FeatureID), null);
            else
                prFeatures.Remove(aFeature.FeatureID);
        }

        // Activate the feature along with any optional parameters. If aActiveFeatures is a null
        // reference, then the defaults are used instead.
        public void ActivateFeature(EnumContainer aFeatureID, DataEventCallback aHandlerToAdd, List<EnumContainer> aActiveFeatures) {
            // A missing feature produces two warnings, one here and one below.
            Feature feature = GetFeature(aFeatureID);
            if (feature == null) {
                ErrorManager.Instance.FireError(MessageLevel.Warning, string.Format("Could not activate feature {0}.", aFeatureID.ToString()), null);
            } else {
                // Append with the new handler created by the interface manager.
                feature.DataEvent = (DataEventCallback)Delegate.Combine(feature.DataEvent, aHandlerToAdd);

                // Set active properties
                feature.ClearActiveParams();
                // A non-null list replaces the defaults entirely, even when empty, which leaves no
                // params active.
                if (aActiveFeatures != null)
                    feature.ActivateFeatureParamRange(aActiveFeatures);
                else {
                    // Active params are reset on every subscription, so a later subscriber
                    // overrides the earlier one's choice.
                    foreach (EnumContainer param in feature.AcceptedParams) {
                        if (param.OnByDefault)
                            feature.ActivateFeatureParam(param);
                    }
                }

                // Change the reader state if this was the first activation on this feature event.
                if (feature.CountDataEventCallbacks() == 1)
                    CoreManager.Instance.ReaderManager.EnqueueSettingsChangeRequest(feature.Activate);
            }
        }

        /// <summary>
        /// Uses the feature's default params.
        /// </summary>
        public void ActivateFeature(EnumContainer aFeatureID, DataEventCallback aHandlerToAdd) {
            ActivateFeature(aFeatureID, aHandlerToAdd, null);
        }

        /// <summary>
        /// Removing a handler that was never added leaves the count unchanged and triggers nothing.
        /// </summary>
        public void DeactivateFeature(EnumContainer aFeatureID, DataEventCallback aHandlerToRemove) {  // the handler is removed to deactivate the feature.
            Feature feature = GetFeature(aFeatureID);
            if (feature == null) {
                ErrorManager.Instance.FireError(MessageLevel.Warning, string.Format("Could not deactivate feature {0}.", aFeatureID), null);
            } else {
                // Remove the handler.
                int lCountBefore = feature.CountDataEventCallbacks();
                feature.DataEvent = (DataEventCallback)Delegate.Remove(feature.DataEvent, aHandlerToRemove);

                // Change the reader state if this removed the last handler on this feature event.
                if (lCountBefore > 0 && feature.CountDataEventCallbacks() == 0)
                    CoreManager.Instance.ReaderManager.EnqueueSettingsChangeRequest(feature.Deactivate);
            }
        }

        /// <summary>
        /// Every feature sees every item; each filters by data type itself.
        /// </summary>
        public void ProcessData(ReaderData aData) {
            foreach (EnumContainer id in prFeatures.Keys)
                prFeatures[id].ProcessData(aData);
        }

        // Builds features from the attributed members of an enum type.
        public void BuildFeatures(Type aEnumType) {
            foreach (MemberInfo mem in aEnumType.GetMembers()) {
                // Enum types expose the instance field value__ holding the underlying value; it is
                // not a member and must be skipped.
                if (mem.MemberType == MemberTypes.Field && mem.Name != "value__") { // this last is an irritating extra field created automatically by the framework.
                    InstanceDataAttribute classInstAttr   = null;
                    LocalisedStringRefAttribute lstringAttr = null;

                    foreach (var attr in mem.GetCustomAttributes(true)) {
                        if (attr.GetType() == typeof(LocalisedStringRefAttribute))
                            lstringAttr = (LocalisedStringRefAttribute)attr;
                        else if (attr.GetType() == typeof(InstanceDataAttribute))
                            classInstAttr = (InstanceDataAttribute)attr;
                    }

                    // Both attributes are required; a member with only one of them produces no
                    // feature.
                    if ((classInstAttr != null) && (lstringAttr != null) && classInstAttr.InstanceData.IsSubclassOf(typeof(Feature))) {
                        // Needs a public parameterless constructor, otherwise CreateInstance
                        // throws.
                        Feature feature = (Feature)Activator.CreateInstance(classInstAttr.InstanceData);
                        if (feature != null)
                            AddFeature(feature);
                    }
                }
            }    
        }
    }
}
