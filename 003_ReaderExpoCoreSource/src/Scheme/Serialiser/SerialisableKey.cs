using System.Xml.Serialization;
using ReaderExpoCore.Source.Utils;
using System.Windows.Forms;

namespace ReaderExpoCore.Source.Scheme.Serialiser
{
     /// <summary>
    /// A serialisable version of a Keys.
    /// </summary>
    public struct SerialisableKey
    {
        /// <summary>
        /// The EnumContainer identifying the Key.
        /// </summary>
        public Keys puKeyValue;

        /// <summary>
        /// The list of Shift on the keboard.
        /// </summary>
        public bool puShift;

        /// <summary>
        /// The list of Alt on the keboard.
        /// </summary>
        public bool puAlt;

        /// <summary>
        /// The list of Ctrl on the keboard.
        /// </summary>
        public bool puCtrl;

        /// <summary>
        /// A constructor for the SerialisableKey.
        /// </summary>
        /// <param name="aKeyValue">Value of Keys.</param>
        /// <param name="aShift">Bool.</param>
        /// <param name="aAlt">Bool.</param>
        /// <param name="aCtrl">Bool.</param>
        public SerialisableKey(Keys aKeyValue,bool aShift,bool aAlt,bool aCtrl)
        {
            puKeyValue = aKeyValue;
            puShift = aShift;
            puAlt = aAlt;
            puCtrl = aCtrl;
        }

        /// <summary>
        /// Method that builds a Key from a Serialised key.
        /// </summary>
        /// <param name="aSerialisableKey">The Serialised key which is to build the Key.</param>
        /// <returns>The Key.</returns>
        public static Keys BuildKey(SerialisableKey aSerialisableKey)
        {
            // The stored key code carries no modifier bits. Each flag adds its modifier back by
            // bitwise OR.
            Keys key = aSerialisableKey.puKeyValue;
            if (aSerialisableKey.puShift)
                key = key | Keys.Shift;
            if (aSerialisableKey.puAlt)
                key = key | Keys.Alt;
            if (aSerialisableKey.puCtrl)
                key = key | Keys.Control;

            return key;
        }



        /// <summary>
        /// Method that builds a SerialisableKey from a Key.
        /// </summary>
        /// <param name="aKey">The Key which is to build the SerialisableKey.</param>
        /// <returns>The SerialisableKey.</returns>
        public static SerialisableKey BuildSerialisableKey(Keys aKey)
        {
            // 0xFFFF keeps only the key-code bits and strips the modifier flags held in the high
            // word. For example, F1 with Control gives just F1 here.
            int intVal = (int)aKey & 0xFFFF;
            bool lshiftKey = false;
            bool lctrlKey = false;
            bool laltKey = false;

            // Each modifier flag is tested independently, so any combination can be recorded.
            if ((aKey & Keys.Control) != 0)
                lctrlKey = true;
            if ((aKey & Keys.Alt) != 0)
                laltKey = true;
            if ((aKey & Keys.Shift) != 0)
                lshiftKey = true;
            return new SerialisableKey((Keys)intVal,lshiftKey,laltKey,lctrlKey);
        }
    }
}
