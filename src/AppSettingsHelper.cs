using System.Configuration;

namespace Torrimex.Navsuite.Common
{
    /// <summary>
    /// Gives the values of the appSettings of the host program's configuration file; a missing key gives null
    /// </summary>
    public static class AppSettingsHelper
    {
        /// <summary>
        /// UDP port of the VNIB to which NMEA configuration packets are sent
        /// </summary>
        public static string NMEACfgPort
        {
            get
            {
                return ConfigurationManager.AppSettings["NMEACfgPort"];
            }
        }

        /// <summary>
        /// UDP port of the VNIB for NCS configuration
        /// </summary>
        public static string NCSCfgPort
        {
            get
            {
                return ConfigurationManager.AppSettings["NCSCfgPort"];
            }
        }

        /// <summary>
        /// IP address of the VNIB
        /// </summary>
        public static string NMEAOutAddress
        {
            get
            {
                return ConfigurationManager.AppSettings["NMEAOutAddress"];
            }
        }

        /// <summary>
        /// Comma list of the port ids that get the NMEA sentences; null or empty means ports 1 to 10
        /// </summary>
        public static string NMEAOutputPorts
        {
            get
            {
                return ConfigurationManager.AppSettings["NMEAOutputPorts"];
            }
        }

        /// <summary>
        /// Comma list of the port ids that get the baud rate; null or empty means ports 1 to 10
        /// </summary>
        public static string NMEABaudRatePorts
        {
            get
            {
                return ConfigurationManager.AppSettings["NMEABaudRatePorts"];
            }
        }
    }
}
