/*
 * Holds a major and minor scheme-file version and orders them, major first and then minor. The
 * scheme manager compares loaded file versions against fixed versions such as 1.0, 1.1, 1.2 and
 * the current 1.3 to choose whether to load, upgrade or revert.
 */
using System;

namespace ReaderExpoCore.Source.Scheme
{
    public class VersionNumber : IComparable
    {
        private int prMajor;
        private int prMinor;

        public VersionNumber(int aMajor, int aMinor)
        {
            this.prMajor = aMajor;
            this.prMinor = aMinor;
        }

        /// <summary>
        /// Defaults to 0.0, which sorts below 1.0, so a container read without a version is treated
        /// as too old.
        /// </summary>
        public VersionNumber()
        {
            this.prMajor = 0;
            this.prMinor = 0;
        }

        /// <summary>
        /// Minor is compared only when the majors match, as numbers rather than text: 1.3 against
        /// 1.12 gives -1, and 2.0 against 1.9 gives 1. Null or any other type throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object aObj)
        {
            if (aObj is VersionNumber)
            {
                VersionNumber lOther = aObj as VersionNumber;
                if (Major < lOther.Major)
                {
                    return -1;
                }
                else if (Major > lOther.Major)
                {
                    return 1;
                }
                else
                {
                    // Major version is the same.
                    if (Minor < lOther.Minor)
                    {
                        return -1;
                    }
                    else if (Minor > lOther.Minor)
                    {
                        return 1;
                    }

                    // Versions are identical.
                    return 0;
                }
            }
            else
            {
                throw new ArgumentException("Object is not a VersionNumber.");
            }
        }

        /// <summary>
        /// The setters are public so that LoadSchemeFile can reset a failed load to 0.0.
        /// </summary>
        public int Major
        {
            get { return prMajor; }
            set { prMajor = value; }
        }

        public int Minor
        {
            get { return prMinor; }
            set { prMinor = value; }
        }

        /// <summary>
        /// Formats as "Major.Minor", for example 1.3 becomes "1.3".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}.{1}", Major, Minor);
        }
    }
}
