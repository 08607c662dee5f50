using System;
using System.Collections.Generic;


namespace Torrimex.Navsuite.NMEAConfiguration
{
    /// <summary>
    /// A custom settting used to indicate the NMEA operations to use on a per port basis
    /// </summary>
    public class CfgSetting
    {
        private int _PortNumber;
        /// <summary>
        /// The port number to which the settings relate
        /// </summary>
        public int PortNumber
        {
            get
            {
                return _PortNumber;
            }
        }      

        /// <summary>
        /// Holds one entry per sentence name, with 1 meaning send and 0 meaning do not send.
        /// BuildConfigPortSettingsXml writes only entries equal to 1, so any other value counts as
        /// disabled.
        /// </summary>
        private Dictionary<string, int> _SentenceSettings;
        /// <summary>
        /// A list of the sentence settings for this port.
        /// The Dictionary must contain at least one entry where the key is a valid NMEA sentence, and the value is either 1 to enable, 0 to disable
        /// </summary>
        public Dictionary<string, int> SentenceSettings
        {
            get
            {
                return _SentenceSettings;
            }
            set
            {
                _SentenceSettings = value;
            }
        }

        /// <summary>
        /// Constructor, to initialise a new instance of the CfgSetting class
        /// </summary>
        /// <param name="portNumber">Port number to associate with this setting</param>
        public CfgSetting(int portNumber)
        {
            // The port number is fixed at construction; the sentence map can be replaced later
            // through SentenceSettings.
            _PortNumber = portNumber;
            _SentenceSettings = new Dictionary<string, int>();            

            // Every sentence named in NMEASentences starts disabled (0), so the dictionary always
            // holds one key per enum member and lookups by enum name never miss.
            String[] names = Enum.GetNames(typeof(NMEASentences));
            foreach (string name in names)
            {
                // Keys are the enum names as written, so APB_M and APB_T are separate entries;
                // ParseConfigObject only sets a key that already exists here, which means sentence
                // ids outside the enum are ignored.
                _SentenceSettings.Add(name, 0);
            }
        }

        /// <summary>
        /// NMEA sentences which can be configured.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum NMEASentences
        {
            /// <summary>
            /// Autopilot Sentence "A"
            /// </summary>
            APA,
            /// <summary>
            /// Autopilot Sentence "B"
            /// </summary>
            APB_M,
            /// <summary>
            /// Autopilot Sentence "B"
            /// </summary>
            APB_T,
            /// <summary>
            /// Bearing - Origin to Destination
            /// </summary>
            BOD,
            /// <summary>
            /// Bearing and Distance to Waypoint - Great Circle
            /// </summary>
            BWC,
            /// <summary>
            /// Depth Below Transducer
            /// </summary>
            DBT,
            /// <summary>
            /// Depth of Water
            /// </summary>
            DPT,
            /// <summary>
            /// Global Positioning System Fix Data
            /// </summary>
            GGA,
            /// <summary>
            /// Geographic Position - Latitude/Longitude
            /// </summary>
            GLL,
            /// <summary>
            /// Heading - Deviation & Variation
            /// </summary>
            HDG,
            /// <summary>
            /// Heading - Magnetic
            /// </summary>
            HDM,
            /// <summary>
            /// Heading - True
            /// </summary>
            HDT,
            /// <summary>
            /// Recommended Minimum Navigation Information
            /// </summary>
            RMB,
            /// <summary>
            /// Recommended Minimum Specific N/S Data
            /// </summary>
            RMC,
            /// <summary>
            /// Track Made Good and Ground Speed
            /// </summary>
            VTG,
            /// <summary>
            /// Cross-Track Error, Measured
            /// </summary>
            XTE,
            /// <summary>
            /// UTC Day, Month, Year and Local Time Zone
            /// </summary>
            ZDA
        };
    }
}
