using System.Xml.Serialization;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.Scheme.Serialiser
{
    /// <summary>
    /// A serialisable version of the EnumContainer class.
    /// </summary>
    public struct SerialisableEnumContainer
    {
        /// <summary>
        /// The string that identifies this EnumContainer's enum type.
        /// </summary>
        public string puEnumTypeString;

        /// <summary>
        /// The string that is this EnumContainer's enum value.
        /// </summary>
        public string puEnumValue;

        /// <summary>
        /// The EnumContainer's integer value.
        /// </summary>
        public int puIntegerValue;

        /// <summary>
        /// A constructor for the SerialisableEnumContainer.
        /// </summary>
        /// <param name="aEnumTypeString">The string that identifies this EnumContainer's enum type.</param>
        /// <param name="aEnumValue">The string that is this EnumContainer's enum value.</param>
        /// <param name="aIntegerValue">The EnumContainer's integer value.</param>
        public SerialisableEnumContainer(string aEnumTypeString, string aEnumValue, int aIntegerValue)
        {
            // The public fields are what XmlSerializer writes, and BuildEnumContainer relies on
            // them to recreate the EnumContainer.
            this.puEnumTypeString = aEnumTypeString;
            this.puEnumValue = aEnumValue;
            this.puIntegerValue = aIntegerValue;
        }

        /// <summary>
        /// Builds a SerialisableEnumContainer from the specified EnumContainer.
        /// </summary>
        /// <param name="aEnumContainer">The EnumContainer from which the SerialisableEnumContainer will be made.</param>
        /// <returns>The SerialisableEnumContainer created.</returns>
        public static SerialisableEnumContainer BuildSerialisableEnumContainer(EnumContainer aEnumContainer)
        {
            // The type string, value name and integer are all kept, so BuildEnumContainer can
            // rebuild an equal EnumContainer.
            return new SerialisableEnumContainer(aEnumContainer.EnumTypeString, aEnumContainer.EnumValue, aEnumContainer.IntegerValue);
        }

        /// <summary>
        /// Rebuilds an EnumContainer from a SerialisableEnumContainer.
        /// </summary>
        /// <param name="aSerialisableEnumContainer">The deserialised version of an EnumContainer that is to be rebuilt.</param>
        /// <returns>The reborn EnumContainer.</returns>
        public static EnumContainer BuildEnumContainer(SerialisableEnumContainer aSerialisableEnumContainer)
        {
            return new EnumContainer(aSerialisableEnumContainer.puEnumTypeString, aSerialisableEnumContainer.puEnumValue, aSerialisableEnumContainer.puIntegerValue);
        }
    }
}
