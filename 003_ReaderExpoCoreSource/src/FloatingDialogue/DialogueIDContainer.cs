using System;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.FloatingDialogue
{
    /// <summary>
    /// Dialogue ID container for enumerated values
    /// </summary>
    public class DialogueIDContainer : ReaderExpoCore.Source.Utils.EnumContainer
    {
        /// <summary>
        /// DialougeID constructor
        /// </summary>
        /// <param name="aEnumType">the type of enumeration</param>
        /// <param name="aValue">the enum</param>
        public DialogueIDContainer(Type aEnumType, Enum aValue)
            : base(UInt16.MaxValue, aEnumType, aValue)
        {

        }
    }
}
