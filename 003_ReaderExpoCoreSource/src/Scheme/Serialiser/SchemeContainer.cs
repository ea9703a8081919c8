using System.Collections.Generic;
using System.Xml.Serialization;

namespace ReaderExpoCore.Source.Scheme.Serialiser
{
    /// <summary>
    /// This is the XML root: a file version plus schemes converted to their serialisable form.
    /// </summary>
    public sealed class SchemeContainer
    {
        #region Members...
        private VersionNumber prFileVersion;
        /// <summary>
        /// List of all the SerialisableSchememes that are in the serialised file.
        /// </summary>
        private List<SerialisableScheme> prSerialisableSchemes;
        #endregion

        #region Creation & Destruction...
        /// <summary>
        /// Constructor for SchemeContainer.
        /// </summary>
        /// <param name="aSchemes">List of Schemes.</param>
        public SchemeContainer(List<Scheme> aSchemes, VersionNumber aSchemeFileVersion)
        {
            prSerialisableSchemes = new List<SerialisableScheme>();
            // The version object is stored by reference, not copied.
            prFileVersion = aSchemeFileVersion;
            
            foreach (Scheme lScheme in aSchemes)
            {
                prSerialisableSchemes.Add(SerialisableScheme.BuildSerialisableScheme(lScheme));
            }
        } // SchemeContainer()

        /// <summary>
        /// Constructor for SchemeContainer.
        /// </summary>
        public SchemeContainer()
        {
            // XmlSerializer requires this parameterless constructor. Deserialised files start at
            // version 0.0 until FileVersion is read from the file.
            prFileVersion = new VersionNumber();
            prSerialisableSchemes = new List<SerialisableScheme>();
        } // SchemeContainer()
        #endregion

        #region Public Properties...
        /// <summary>
        /// The amended version number of the serialised schemes.
        /// </summary>
        public VersionNumber FileVersion
        {
            // The public get/set pairs are what XmlSerializer reads and writes.
            get { return prFileVersion; }
            set { prFileVersion = value; }
        }

        /// <summary>
        /// A list of all the SerialisableSchemes in the serialised file.
        /// </summary>
        public List<SerialisableScheme> SerialisableSchemes
        {
            get { return prSerialisableSchemes; }
            set { prSerialisableSchemes = value; }
        }
        #endregion
    }
}
