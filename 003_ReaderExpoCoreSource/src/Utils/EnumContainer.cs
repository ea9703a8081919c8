using System;
using System.Reflection;
using TORRADOR.Readers;

namespace ReaderExpoCore.Source.Utils
{
    /// <summary>
    /// Class to provide a wrapper around enumerations for the application.
    /// This class adds the ability to easily localise strings, and provides the ability to
    /// attach instance data to the enum types.
    /// This allows more advanced enums when creating the application.
    /// </summary>
    public class EnumContainer
    {
        
        private string prEnumTypeString = "";
        private string prEnumValue = "";
        private int prIntValue = -1;
        private System.Type prInstanceData;
        private string prLocalisedString = "";
        private bool prOnByDefault;

        /// <summary>
        /// Proper, new implementation of EnumContainer.
        /// </summary>
        /// <param name="aEnumType">The enum example typeof(enumHere) for example.</param>
        /// <param name="aEnumValue">Enum.ENUM.</param>
        public EnumContainer(System.Type aEnumType, Enum aEnumValue) : this(aEnumType.AssemblyQualifiedName, aEnumValue)
        {
        }

        /// <summary>
        /// Constructor which adds an offset to the integer value of the enum.
        /// </summary>
        /// <param name="aEnumOffset">Offset from the beginning of the enum.</param>
        /// <param name="aEnumType">The enum example typeof(enumHere) for example.</param>
        /// <param name="aEnumValue">Enum.ENUM.</param>
        public EnumContainer(int aEnumOffset, System.Type aEnumType, Enum aEnumValue) : this(aEnumOffset, aEnumType.AssemblyQualifiedName, aEnumValue)
        {
        }

        public EnumContainer(string aEnumType, Enum aEnumValue) : this(0, aEnumType, aEnumValue)
        {
            
        }

        /// <summary>
        /// The offset is added to the enum's integer value; for example an offset of 100 with a
        /// value whose integer is 3 gives IntegerValue 103.
        /// </summary>
        public EnumContainer(int aEnumOffset, string aEnumType, Enum aEnumValue)
        {
            prEnumTypeString = aEnumType;
            // Resolved by assembly-qualified name or type name; if the type cannot be loaded it
            // returns null and the value stays "" and -1.
            var enumType = GetEnumType();

            // A value that is not defined in the enum, such as a cast integer, also leaves
            // EnumValue "" and IntegerValue -1.
            if (aEnumValue != null && enumType != null && Enum.IsDefined(enumType, aEnumValue))
            {
                prEnumValue = aEnumValue.ToString();
                prIntValue = aEnumOffset + Convert.ToInt32(aEnumValue);
            }
          
            // The three Store calls read prEnumValue, so they must run after it is set above.
            StoreInstanceData();
            StoreLocalisedString();
            StoreOnByDefault();

        }

        /// <summary>
        /// An alternate enum implementation which doesn't cast to an enumeration.
        /// </summary>
        /// <param name="aEnumType">String representation of the enum type.</param>
        /// <param name="aEnumValue">The ENUMVALUE in enum.ENUMVALUE</param>
        /// <param name="aIntegerValue">The integer value of the enum, which is done manually to avoid loading an unknown type.</param>
        public EnumContainer(string aEnumType, string aEnumValue, int aIntegerValue)
        {
            prEnumTypeString = aEnumType;
            prEnumValue = aEnumValue;
            prIntValue = aIntegerValue;

            StoreInstanceData();
            StoreLocalisedString();
            StoreOnByDefault();
        }

        /// <summary>
        /// Only EnumValue is compared, so values with the same name from different enum types are
        /// equal; GetHashCode follows the same rule.
        /// </summary>
        public override bool Equals(object aObject)
        {
            if (aObject == null)
            {
                return false;
            }
            return aObject is EnumContainer && (aObject as EnumContainer).EnumValue == EnumValue;
        }

        /// <summary>
        /// A null container converts to 0, not -1, while an unset container converts to -1.
        /// </summary>
        public static implicit operator int(EnumContainer aRHS)
        {
            return aRHS != null ? aRHS.IntegerValue : 0;
        }

        /// <summary>
        /// The string representation of the enumeration, eg the "ENUMVALUE in enum.ENUMVALUE".
        /// </summary>
        public string EnumValue
        {
            get { return prEnumValue; }
            set { prEnumValue = value; }
        }

        public int IntegerValue
        {
            get { return prIntValue; }
            set { prIntValue = value; }
        }

        /// <summary>
        /// The lookup for the enum type. For example the enum.ENUM has a EnumTypeString of typeof(enum).tostring();
        /// </summary>
        public string EnumTypeString
        {
            get { return prEnumTypeString; }
            set { prEnumTypeString = value; }
        }

        /// <summary>
        /// Readonly property to represent the localised string for a given enumeration value.
        /// If no localised string could be found, this presents the enum value as the LocalisedString
        /// </summary>
        public string LocalisedString
        {
            get { return prLocalisedString; }
        }

        public bool OnByDefault
        {
            get { return prOnByDefault; }
        }

        public void StoreLocalisedString()
        {
            var success = true;
            var locString = "";
            LocalisedStringRefAttribute[] attribs = new LocalisedStringRefAttribute[0];
            FieldInfo fieldInfo = null;

            var enumType = GetEnumType();


            // With no value or an unloadable type, LocalisedString falls back to EnumValue, which
            // may be "" or null.
            if (string.IsNullOrEmpty(prEnumValue) || enumType == null)
            {
                success = false;
            }

            if (success)
            {
                fieldInfo = enumType.GetField(prEnumValue);
                if (fieldInfo == null)
                    success = false;
            }

            if (success)
            {
                attribs = fieldInfo.GetCustomAttributes(typeof (LocalisedStringRefAttribute), false) as LocalisedStringRefAttribute[];
                // If no resource manager has been set through Utilities.SetResourceManager, the
                // raw enum name is used with no warning.
                if (attribs.Length == 0 || !Utilities.HasResourceManager())
                    success = false;
            }

            if (success)
            {
                locString = Utilities.GetLocalisedString(attribs[0].LocalisedStringRef);
                // A missing resource entry logs a warning and falls back to the enum name, so a
                // bad reference still shows a label.
                if (locString == null || locString == "")
                {
                    ErrorManager.Instance.FireError(MessageLevel.Warning,
                                                    string.Format(
                                                        "No localised string could be found for reference {0}",
                                                        attribs[0].LocalisedStringRef), null);
                    success = false;
                }
            }

            if (!success)
            {
                locString = EnumValue;
            }

            prLocalisedString = locString;
        }

        public System.Type GetEnumType()
        {
            return System.Type.GetType(prEnumTypeString, false);
        }

        /// <summary>
        /// Parses the stored enum value against the enum type and stores its string form as the enum type string.
        /// </summary>
        public void GetEnumValue()
        {
            var success = true;
            Enum retVal = null;

            System.Type enumType = GetEnumType();
            if (enumType == null)
            {
                success = false;
            }

            if (success)
            {
                // Enum.Parse throws if EnumValue does not name a member of enumType.
                object enumVal = Enum.Parse(enumType, EnumValue);

                if (enumVal == null || !(enumVal is Enum))
                {
                    success = false;
                }
                else
                {
                    retVal = enumVal as Enum;
                }
            }

            if (!success)
                retVal = null;

            // A type that does not load leaves the enum type string as it was.
            if (retVal != null)
                prEnumTypeString = retVal.ToString();
        }

        public override string ToString()
        {
            return LocalisedString;
        }

        public override int GetHashCode()
        {
            // prEnumValue can be assigned null through EnumValue, and then this call throws.
            return prEnumValue.GetHashCode();
        }

        private void StoreInstanceData()
        {
            var success = true;

            var enumType = GetEnumType();
            FieldInfo fieldInfo = null;

            if (enumType == null || prEnumValue == null)
            {
                success = false;
            }

            if (success)
            {
                fieldInfo = enumType.GetField(prEnumValue);
                if (fieldInfo == null)
                    success = false;
            }

            if (success)
            {
                // The attribute's type is taken as the instance data; a value without it gets
                // object.
                var attribs = fieldInfo.GetCustomAttributes(typeof (InstanceDataAttribute), false) as InstanceDataAttribute[];
                if (attribs.Length != 0)
                {
                    enumType = attribs[0].InstanceData;
                }
                else
                {
                    enumType = typeof (object);
                }
            }

            if (!success)
            {
                enumType = typeof (object);
            }

            prInstanceData = enumType;
        }

        private void StoreOnByDefault()
        {
            var success = true;
            var storeOn = false;
            FieldInfo enumField = null;

            if (GetEnumType() == null || prEnumValue == null)
            {
                success = false;
            }

            if (success)
            {
                enumField = GetEnumType().GetField(prEnumValue);
                success = enumField != null;
            }

            if (success)
            {
                var atts = enumField.GetCustomAttributes(typeof (OnByDefaultAttribute), false) as OnByDefaultAttribute[];
                // Without the attribute the value is off by default.
                storeOn = atts.Length != 0 ? atts[0].OnByDefault : false;
            }

            if (!success)
            {
                prOnByDefault = false;
            }
            prOnByDefault = storeOn;
        }
    }

    /// <summary>
    /// Attribute class to store a localised string reference alongside an enum value.
    /// </summary>
    public class LocalisedStringRefAttribute : Attribute
    {
        private readonly string prString;

        public LocalisedStringRefAttribute(string aString)
        {
            prString = aString;
        }

        public string LocalisedStringRef
        {
            get { return prString; }
        }
    }

    /// <summary>
    /// Attribute class to store the Type of instance data to be contained within an enum.
    /// This is the Type for the instance of an ENUM.ENUM2.
    /// </summary>
    public class InstanceDataAttribute : Attribute
    {
        private readonly System.Type prInstance;

        public InstanceDataAttribute(System.Type aInstance)
        {
            prInstance = aInstance;
        }

        public System.Type InstanceData
        {
            get { return prInstance; }
        }
    }

    /// <summary>
    /// Attribute class to store a flag relating to whether or not an enum value
    /// should be automatically selected, or it's enabled state should be activated.
    /// </summary>
    public class OnByDefaultAttribute : Attribute
    {
        private readonly bool prOnByDefault;

        public OnByDefaultAttribute(bool aOnByDefault)
        {
            prOnByDefault = aOnByDefault;
        }

        public bool OnByDefault
        {
            get { return prOnByDefault; }
        }
    }
}
