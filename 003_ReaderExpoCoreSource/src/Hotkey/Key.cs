/*
 * Holds a character plus its modifier flags, with no setters. Equality and hashing use both
 * fields, so two Keys with the same character and modifiers are interchangeable as dictionary or
 * set keys.
 */
using System;

namespace ReaderExpoCore.Source.Hotkey
{
    public class Key  : IComparable<Key>
    {
        private char prKeyValue;
        private KeyModifier prModifiers;

        public Key(char aKey, KeyModifier aModifiers)
        {
            prKeyValue = aKey;
            prModifiers = aModifiers;
        }

        public char KeyValue
        {
            get { return prKeyValue;  }
        }

        public KeyModifier KeyModifiers
        {
            get { return prModifiers; }
        }

        public override string ToString()
        {
            // Defers to object's default, which gives the type name rather than the character or
            // modifiers.
            return base.ToString();
        }

        int IComparable<Key>.CompareTo(Key aRHS)
        {
            if (KeyValue != aRHS.KeyValue)
            {
                // Only 0 means a match: any differing character gives -1, and the same character
                // with different modifiers gives 1.
                return -1; //Don't bother to test keymodifiers as they not both apply.
            }
            else
            {
                if (KeyModifiers != aRHS.KeyModifiers)
                {
                    return 1; //Same character though different modifiers.
                }
            }
            return 0; //Same character, with same modifiers.
        }

        public override bool Equals(object aRHS)
        {
            if (aRHS is Key)
            {
                Key lTempKey = aRHS as Key;
                if ((lTempKey.KeyModifiers == KeyModifiers) && (lTempKey.KeyValue == KeyValue))
                {
                    return true;
                }
                return false;
                
            }
            else
            {
                // Null and any non-Key object fall back to object's reference equality.
                return base.Equals(aRHS);
            }

        }

        public override int GetHashCode()
        {
            // Both fields feed the hash, so Keys that Equals treats as equal always hash the same.
            return KeyValue.GetHashCode() ^ KeyModifiers.GetHashCode();
        }
    }
}
