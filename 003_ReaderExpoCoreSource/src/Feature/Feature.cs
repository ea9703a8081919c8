/*
 * Abstract base for a reader feature: it keeps the parameters it accepts, the subset currently
 * active, and one multicast callback for relevant reader data. Subclasses decide relevance by data
 * type and apply or undo their effect on reader settings passed by reference; Activate hands them
 * the active parameter list. The handler count lets callers detect the first and last subscriber.
 */
using System;
using System.Collections.Generic;

using TORRADOR.Readers.FullPage;

using ReaderExpoCore.Source.Reader;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.Feature {
    public abstract class Feature : IComparable<Feature> {
        private DataEventCallback prDataEventCallback;      // A single callback for every event.
        private EnumContainer prFeatureID;

        // The acceptable and currently active parameters.
        private List<EnumContainer> prAcceptedParams;
        private List<EnumContainer> prActiveParams;



        public Feature(EnumContainer aFeatureID, EnumContainer[] aAcceptedParams) {
            prFeatureID = aFeatureID;

            // Copies the array, so later changes to the caller's array do not alter the accepted
            // set.
            prAcceptedParams = new List<EnumContainer>(aAcceptedParams);

            // Only the default parameters are on to begin with.

            prActiveParams = new List<EnumContainer>();

            // For example, accepted params A (on by default) and B (off) start with only A active.
            foreach (EnumContainer paramID in aAcceptedParams) {
                if (paramID.OnByDefault)
                    prActiveParams.Add(paramID);
            }            
        }

        /// <summary>
        /// A feature built this way accepts no parameters, so ActivateFeatureParam never adds
        /// anything and the active list stays empty.
        /// </summary>
        public Feature(EnumContainer aFeatureID) : this(aFeatureID, new EnumContainer[] { }) {

        }

        // Callback method.
        public DataEventCallback DataEvent {
            get { return prDataEventCallback; }
            set { prDataEventCallback = value; }
        }

        public EnumContainer FeatureID {
            get { return prFeatureID; }
            set { prFeatureID = value; }
        }

        public List<EnumContainer> AcceptedParams {
            get { return prAcceptedParams; }
        }

        public List<EnumContainer> ActiveFeatureParams {
            get { return prActiveParams; }
        }



        // Abstract methods
        public abstract void DoActivation(ref ReaderSettings aSettings, List<EnumContainer> aActiveParams);
        public abstract void DoDeactivation(ref ReaderSettings aSettings);

        public abstract bool IsDataRelevent(DataType aDataType);



        // Public

        // Examine the incoming data to see if it is relevent to this feature. If it is, run the appropriate event.
        public void ProcessData(ReaderData aData) {
            // The null check skips dispatch when no handler is subscribed; invoking a null
            // delegate would throw.
            if (IsDataRelevent(aData.DataType) && DataEvent != null)
                DataEvent(aData);
        }

        /// <summary>
        /// Each handler combined into the delegate counts once, so two subscriptions give 2; no
        /// delegate gives 0.
        /// </summary>
        public int CountDataEventCallbacks() {
            if (prDataEventCallback != null)
                return prDataEventCallback.GetInvocationList().Length;
            else
                return 0;
        }

        // These get fired by the feature manager when the number of clients changes between 1 and 0.
        public void Activate(ref ReaderSettings aSettings) {
            DoActivation(ref aSettings, prActiveParams);
        }

        public void Deactivate(ref ReaderSettings aSettings) {
            DoDeactivation(ref aSettings);
        }

        public void ActivateFeatureParam(EnumContainer aFeatureParam) {
            // Parameters outside the accepted set are silently ignored.
            if (prAcceptedParams.Contains(aFeatureParam))
                prActiveParams.Add(aFeatureParam);
        }

        public void ActivateFeatureParamRange(List<EnumContainer> aFeatureParams) {
            foreach (EnumContainer param in aFeatureParams)
                ActivateFeatureParam(param);
        }

        public void ClearActiveParams() {
            prActiveParams.Clear();
        }



        // IComparable<Feature> Operators
        public int CompareTo(Feature aRHS) {
            // Ordering compares only the numeric enum values of the two IDs.
            return prFeatureID.EnumValue.CompareTo(aRHS.FeatureID.EnumValue);
        }
    }
}
