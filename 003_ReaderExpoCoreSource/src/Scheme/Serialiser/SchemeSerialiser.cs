using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ReaderExpoCore.Source.Utils;

namespace ReaderExpoCore.Source.Scheme.Serialiser
{
    /// <summary>
    /// Reads and writes a SchemeContainer as XML at one fixed path.
    /// </summary>
    public sealed class SchemeSerialiser
    {
        #region Members...
        /// <summary>
        /// The file location.
        /// </summary>
        private string prFileLocation;

        /// <summary>
        /// Dictionary of Schemes where the name of the Scheme is the key and the Scheme is the value.
        /// </summary>
        private Dictionary<string, Scheme> prSchemes;
        #endregion

        #region Creation & Destruction...
        /// <summary>
        /// Constructor for SchemeSerialiser.
        /// </summary>
        /// <param name="aFileLocation">The location of the serialised file.</param>
        public SchemeSerialiser(string aFileLocation)
        {
            prFileLocation = aFileLocation;
            prSchemes = new Dictionary<string, Scheme>();
        }
        #endregion

        #region Public Methods...
        /// <summary>
        /// Serialises the given Schemes and stores them in the SchemeSerialiser's file location.
        /// </summary>
        /// <param name="aSchemeContainer">A list of Schemes to be serialised.</param>
        public void SerialiseSchemes(SchemeContainer aSchemeContainer)
        {
            // FileMode.Create truncates an existing file, so the previous contents are lost once
            // writing starts.
            Stream lStream = File.Open(prFileLocation, FileMode.Create);

            try
            {
                XmlSerializer serialiser = new XmlSerializer(aSchemeContainer.GetType());
                serialiser.Serialize(lStream, aSchemeContainer);
            }
            finally
            {
                // Closed even when serialising throws, so the file is not left locked.
                lStream.Close();
            }
        }

        /// <summary>
        /// Reads serialised schemes from the SchemeSerialiser's file location and deserialises them.
        /// </summary>
        /// <returns>Returns a list containing any schemes found in the serialised file.</returns>
        public SchemeContainer DeserialiseSchemes()
        {
            SchemeContainer lSchemeContainer = null;

            // Opening is outside the try, so a missing or locked file throws to the caller.
            // LoadSchemeFile catches that.
            Stream lStream = File.Open(prFileLocation, FileMode.Open, FileAccess.Read);

            try
            {
                XmlSerializer deserialiser = new XmlSerializer(typeof(SchemeContainer));
                XmlReaderSettings lReaderSettings = new XmlReaderSettings();
                // With no resolver, external DTDs and entities are not fetched during parsing.
                lReaderSettings.XmlResolver = null;
                XmlReader lReader = XmlReader.Create(lStream, lReaderSettings);
                lSchemeContainer = deserialiser.Deserialize(lReader) as SchemeContainer;
            }
            catch (Exception ex)
            {
                // Parse failures are reported here, and the method returns null instead of
                // throwing.
                ErrorManager.Instance.FireError(MessageLevel.SeriousError, "Failed to load schemes from file.", ex);
            }

            // The stream is closed on both the success and the failure path.
            lStream.Close();

            return lSchemeContainer;
        }
        #endregion
    }
}
