using System;
using System.IO;
using System.Xml;

using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;

using System.Diagnostics;
using System.Collections.Generic;


using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Logging;

namespace Torrimex.Navsuite.NMEAConfiguration
{
    /// <summary>
    /// A class to handle get/set of NMEACfg on the VNIB
    /// </summary>
    public class NMEACfg : INMEACfg
    {
        private string _Cfg;
        private CfgSetting _CfgSetting;
        private int _BaudRate = 4800;

        private string _ServerURL = string.Empty;
        private int _NmeaCfgPort = int.Parse(AppSettingsHelper.NMEACfgPort);
        private int _NCSCfgPort = int.Parse(AppSettingsHelper.NCSCfgPort);

        /// <summary>
        /// Constructor to initialise a new instance of the NMEACfg class
        /// </summary>
        public NMEACfg()
        {
            Initialise();
        }

        private void Initialise()
        {
            // The get request is sent twice in a row and only the second reply is kept, so two
            // exchanges with the box happen on every construction.
            _Cfg = GetSettingFromVnib();
            _Cfg = GetSettingFromVnib();
            
            // _CfgSetting is always null at this point in a new instance, so the parse always
            // runs; it gives null when the reply has no port element.
            if (_CfgSetting == null)
            {
                _CfgSetting = ParseConfigObject();                
            }
        }
          
        /// <summary>
        /// Gets or sets port/sentence configuration (NMEA Log data)
        /// </summary>
        public CfgSetting Cfg
        {
            get
            {
                return _CfgSetting;
            }
            set
            {
                _CfgSetting = value;
                // Setting Cfg sends the whole stored configuration straight to the box; assigning
                // null sends a packet whose port section is replaced by an empty port element.
                UpdateAllNMEASentences();
            }
        }

        /// <summary>
        /// Sets the current VNIB baud rate
        /// </summary>
        public int BaudRate
        {
            set
            {
                // No packet is sent when the rate equals the last known one. That value is 4800 at
                // first, or the last baud rate read by ParseConfigObject.
                if (value != _BaudRate)
                {
                    _BaudRate = value;
                    UpdateAllNMEABaudRates();
                }
            }
        }

        /// <summary>
        /// Gets the NMEACfg setting from the VNIB
        /// </summary>
        /// <returns>string containing xml</returns>
        private string GetSettingFromVnib()
        {
            string getCommand = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<NavBridge>\n" +
                "<packet>Request:Get</packet>\n" +
                "</NavBridge>\n";

            string setCommand = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<NavBridge>\n" +
                "<packet>Request:Set</packet>\n" +
                "<sim>off</sim>\n" +
                "<idle>6</idle>\n" +
                "<updateRate>0</updateRate>\n" +
                "<baud port=\"1\" rate=\"4800\"/>\n" +
                "<baud port=\"2\" rate=\"4800\"/>\n" +
                "<baud port=\"3\" rate=\"4800\"/>\n" +
                "<baud port=\"4\" rate=\"4800\"/>\n" +
                "<baud port=\"5\" rate=\"4800\"/>\n" +
                "<baud port=\"6\" rate=\"4800\"/>\n" +
                "<baud port=\"7\" rate=\"4800\"/>\n" +
                "<baud port=\"8\" rate=\"4800\"/>\n" +
                "<baud port=\"9\" rate=\"4800\"/>\n" +
                "<baud port=\"10\" rate=\"4800\"/>\n" +
                "<crc_checking port=\"1\" on=\"true\"/>\n" +
                "<crc_checking port=\"2\" on=\"true\"/>\n" +
                "<crc_checking port=\"3\" on=\"true\"/>\n" +
                "<crc_checking port=\"4\" on=\"true\"/>\n" +
                "<crc_checking port=\"5\" on=\"true\"/>\n" +
                "<crc_checking port=\"6\" on=\"true\"/>\n" +
                "<crc_checking port=\"7\" on=\"true\"/>\n" +
                "<crc_checking port=\"8\" on=\"true\"/>\n" +
                "<crc_checking port=\"9\" on=\"true\"/>\n" +
                "<crc_checking port=\"10\" on=\"true\"/>\n" +
                "<port id=\"5\">\n" +
                "<sentence id=\"APB_M\" rate=\"2000\" />\n" +
                "<sentence id=\"BWC\" rate=\"2000\" />\n" +
                "<sentence id=\"GLL\" rate=\"2000\" />\n" +
                "<sentence id=\"RMB\" rate=\"2000\" />\n" +
                "<sentence id=\"RMC\" rate=\"2000\" />\n" +
                "<sentence id=\"VTG\" rate=\"2000\" />\n" +
                "<sentence id=\"XTE\" rate=\"2000\" />\n" +
                "</port>\n" +
                "</NavBridge>\n";

            string cfg = SendPacketToVnib(getCommand, _NmeaCfgPort);

            // The box is expected to answer a get with a document holding Request:Set. Any other
            // reply, including the empty string returned after a socket failure, leads to sending
            // the default configuration, and the reply to that set becomes _Cfg.
            if (cfg.Contains("Request:Set") == false)
            {
                // unexpected response, try updating the VNIB setting to the defaults above
                cfg = SendPacketToVnib(setCommand, _NmeaCfgPort);
            }
            
            return cfg;          
        }

        /// <summary>
        /// Updates all NMEA baud rates
        /// </summary>
        private void UpdateAllNMEABaudRates()
        {
            string newSetting = BuildBaudRateSettingsXml();
            if (newSetting == string.Empty)
            {
                return;
            }

            string existingSetting = _Cfg;

            StringBuilder existing = new StringBuilder(existingSetting);

            // determine the baud port settings segment of the cfg xml string
            Regex baud = new Regex("<baud");
            Regex checking = new Regex("<crc_checking");
            // The baud section runs from the first <baud up to the first <crc_checking.
            // Regex.Match gives index 0 when nothing is found, so the stored xml must keep these
            // tags in this order or Substring gets the wrong range or throws.
            Match m = baud.Match(existingSetting);
            int iStart = m.Index;
            m = checking.Match(existingSetting);
            int iEnd = m.Index;
            int iLen = iEnd - iStart;
            string baudSegment = existingSetting.Substring(iStart, iLen);
            if (baudSegment == string.Empty)
            {
                // the stored configuration has nothing to replace, as when the VNIB could not be read
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Error - Failed to update NMEACfg on Vnib");
                return;
            }

            // Every copy of the old baud text is replaced, not only the first one.
            existing.Replace(baudSegment, newSetting);
            
            _Cfg = existing.ToString();

            //Send To VNIB
            string response = SendPacketToVnib(_Cfg, _NmeaCfgPort);

            // check the reply from the VNIB to see if the change was successful
            if (response.Contains("<Result>true</Result>") == false)
            {
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Error - Failed to update NMEACfg on Vnib");
            }
        }

        /// <summary>
        /// Updates all NMEA sentences
        /// </summary>
        private void UpdateAllNMEASentences()
        {
            string newSetting = BuildConfigPortSettingsXml();

            string existingSetting = _Cfg;

            StringBuilder existing = new StringBuilder(existingSetting);

            // determine the port/sentence settings segment of the cfg xml string 
            Regex start = new Regex("<port");
            Regex stop = new Regex("</NavBridge>");
            // The port section runs from the first <port to </NavBridge>, so any elements placed
            // after the ports are also replaced.
            Match m = start.Match(existingSetting);
            int iStart = m.Index;
            m = stop.Match(existingSetting);
            int iEnd = m.Index;
            int iLen = iEnd - iStart;
            string cfgSegment = existingSetting.Substring(iStart, iLen);
            if (cfgSegment == string.Empty)
            {
                // the stored configuration has nothing to replace, as when the VNIB could not be read
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Error - Failed to update NMEACfg on Vnib");
                return;
            }

            // if all checkboxes are unchecked
            if (newSetting == string.Empty)
            {
                // When no sentence is enabled, a bare port element stands in for the section so
                // the packet still marks where the ports go.
                newSetting = "<port></port>";
            }

            // replace the old port/sentence segment in the xml string with the new port/sentence segment
            existing.Replace(cfgSegment, newSetting);

            // overwrite the global _Cfg xml string value with the updated value
            _Cfg = existing.ToString();

            // update the VNIB with the updated port/sentence segment xml string
            string response = SendPacketToVnib(_Cfg, _NmeaCfgPort);

            // check the reply from the VNIB to see if the change was successful
            if (response.Contains("<Result>true</Result>") == false)
            {
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Error - Failed to update NMEACfg on Vnib");
            }
        }


        /// <summary>
        /// Send the specified xml string to the VNIB
        /// </summary>
        /// <param name="settingToSend">xml string</param>
        /// <param name="portNumber">UDP port</param>
        /// <returns></returns>
        private string SendPacketToVnib(string settingToSend, int portNumber)
        {
            // Only one datagram is read back, so a reply must fit in one packet of at most 20000
            // bytes. ReceiveFrom gives up after five seconds, and the caller then gets an empty string.
            Socket sock = null;
            string outcome = string.Empty;

            try
            {
                // Open a packet (async) socket
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                sock.ReceiveTimeout = 5000;

                // Accept connections on any interface 
                sock.Bind(new IPEndPoint(IPAddress.Any, 0));

                // Create a receiving end point
                string sendAddress = AppSettingsHelper.NMEAOutAddress;
                IPEndPoint receiver = new IPEndPoint(IPAddress.Parse(sendAddress), portNumber);

                // Text is sent and read as ASCII, so characters outside ASCII do not survive the
                // round trip.
                sock.SendTo(Encoding.ASCII.GetBytes(settingToSend.Trim()), receiver);
                byte[] buffer = new byte[20000];
                //The EndPoint object will become the origin host when the packet is received from the server.
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                int bytesReceived = sock.ReceiveFrom(buffer, ref sender);
                outcome = Encoding.ASCII.GetString(buffer, 0, bytesReceived);

            }
            catch (Exception exception)
            {
                 // Failures are published but not thrown again; callers get an empty string and
                 // see no exception.
                 Toolkit.ExceptionManagement.ExceptionManager.Publish(exception);
            }

            // clean up
            finally
            {
                // If the Socket constructor itself throws, sock is still null here.
                sock.Close();
            }

            return outcome;
        }


        /// <summary>
        /// Converts VNIB XML cfg string to local port/sentence collection
        /// </summary>
        /// <returns></returns>
        private CfgSetting ParseConfigObject()
        {
            if (_Cfg == null)
            {
                return null;
            }

            List<CfgSetting> portSettings = new List<CfgSetting>();

            TextReader xmlReader = null;
            XmlTextReader reader = null;

            try
            {
                xmlReader = new StringReader(_Cfg);
                reader = new XmlTextReader(xmlReader);
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;

                reader.MoveToContent();

                int port = 0;
                CfgSetting currentPortSettings = null;

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            //Get the Baud rate for this port
                            if (reader.Name.ToUpper().Equals("BAUD") && reader.HasAttributes)
                            {
                                // Each baud element overwrites _BaudRate, so the rate of the last
                                // baud element in the document wins.
                                for (int attribIndex = 0; attribIndex < reader.AttributeCount; attribIndex++)
                                {
                                    reader.MoveToAttribute(attribIndex);

                                    if (reader.Name.ToUpper().Equals("RATE"))
                                    {
                                        _BaudRate = Convert.ToInt32(reader.Value);
                                        break;
                                    }
                                }
                            }

                            //Create a new collection for each port found
                            if (reader.Name.ToUpper().Equals("PORT") && reader.HasAttributes)
                            {
                                //Assumption: Only one attribute on the port element. <port id="1"/>
                                for (int attribIndex = 0; attribIndex < reader.AttributeCount; attribIndex++)
                                {
                                    reader.MoveToAttribute(attribIndex);

                                    // Convert.ToInt16 throws on anything that is not a number, and
                                    // the catch below then ends the parse early.
                                    port = Convert.ToInt16(reader.Value);
                                    currentPortSettings = new CfgSetting(port);
                                }
                            }

                            //Found a sentence element - check which it is and enable/disable accordingly
                            if (reader.Name.ToUpper().Equals("SENTENCE") && reader.HasAttributes)
                            {
                                //Assumption: Only one attribute on the sentence element. <sentence id="APB" >
                                for (int attribIndex = 0; attribIndex < reader.AttributeCount; attribIndex++)
                                {
                                    reader.MoveToAttribute(attribIndex);
                                    // A sentence before any port element leaves
                                    // currentPortSettings null and throws here. Only the id value
                                    // is matched, but any attribute value equal to an enum name
                                    // also enables that sentence.
                                    if (currentPortSettings.SentenceSettings.ContainsKey(reader.Value))
                                    {
                                        currentPortSettings.SentenceSettings[reader.Value] = 1;
                                    }
                                }
                            }

                            break;

                        case XmlNodeType.EndElement:
                            if (reader.Name.ToUpper().Equals("PORT"))
                            {//Ensure we have at least one collection of each sentence type
                                if (currentPortSettings == null)
                                {
                                    currentPortSettings = new CfgSetting(0);
                                }
                                // Closing a port element adds the current object, so a port
                                // element with no id adds the previous port's object again.
                                portSettings.Add(currentPortSettings);
                            }
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                Toolkit.ExceptionManagement.ExceptionManager.Publish(exception);
            }
            finally
            {
                // If StringReader cannot be created, xmlReader is null here.
                xmlReader.Close();
                reader.Close();
            }

            if (portSettings.Count > 0)
            {
                // Only the first port is returned, and its sentence map is applied to every target
                // port when writing.
                return portSettings[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an xml string with port/sentence info constructed from the current CfgSetting object.
        /// The xml representation built by this method is the port setting only, and the xml 
        /// returned is not an exact representation of the VNIB cfg setting.
        /// </summary>
        /// <returns></returns>
        private string BuildConfigPortSettingsXml()
        {
            // Returns empty when nothing is enabled, so that case reaches the box as the bare port
            // element set in UpdateAllNMEASentences.
            if (_CfgSetting != null && _CfgSetting.SentenceSettings.ContainsValue(1))
            {
                TextWriter outputWriter = new StringWriter();
                XmlTextWriter writer = new XmlTextWriter(outputWriter);
                writer.Formatting = Formatting.Indented;

                // Note: _CfgSetting always represents a single port settings, and this port settings object
                // is applied to all ports. In the future if we wish to explicitly specify the target port for
                // NMEA sentences, then a list of CfgSetting could be passed in (one for each port) and 
                // this loop processed accordingly.
                string[] targetPorts;
                if (AppSettingsHelper.NMEAOutputPorts == null ||
                    AppSettingsHelper.NMEAOutputPorts == string.Empty)
                {
                    targetPorts = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" };
                }
                else
                {
                    // The setting is a comma list of port ids such as "1,5"; parts are used
                    // unchanged, so spaces stay in the id.
                    targetPorts = AppSettingsHelper.NMEAOutputPorts.Split(',');
                }
                foreach (string portId in targetPorts)
                {
                    writer.WriteStartElement("port");
                    writer.WriteAttributeString("id", portId);

                    foreach (string key in _CfgSetting.SentenceSettings.Keys)
                    {
                        if (_CfgSetting.SentenceSettings[key] == 1)
                        {
                            writer.WriteStartElement("sentence");
                            writer.WriteAttributeString("id", key);
                            // Every enabled sentence is given a fixed rate of 2000, the same value
                            // used in the default set command.
                            writer.WriteAttributeString("rate", "2000");
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                    writer.Flush();
                }
                string outcome = outputWriter.ToString();
                outputWriter.Close();
                writer.Close();

                return outcome;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds XML packet for use in NMEA baud rate configuration
        /// </summary>
        /// <returns></returns>
        private string BuildBaudRateSettingsXml()
        {
            // Checks only that _Cfg is not null; UpdateAllNMEABaudRates still relies on the baud
            // and crc_checking tags being present.
            if (_Cfg != null)
            {
                TextWriter outputWriter = new StringWriter();
                XmlTextWriter writer = new XmlTextWriter(outputWriter);
                writer.Formatting = Formatting.Indented;

                string[] targetPorts;
                if (AppSettingsHelper.NMEABaudRatePorts == null ||
                    AppSettingsHelper.NMEABaudRatePorts == string.Empty)
                {
                    targetPorts = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" };
                }
                else
                {
                    // Same comma list format as NMEAOutputPorts. Each listed port gets the single
                    // current _BaudRate, so ports cannot have different rates.
                    targetPorts = AppSettingsHelper.NMEABaudRatePorts.Split(',');
                }

                foreach (string port in targetPorts)
                {
                    writer.WriteStartElement("baud");
                    writer.WriteAttributeString("port", port);
                    writer.WriteAttributeString("rate", _BaudRate.ToString());
                    writer.WriteEndElement();
                }

                writer.Flush();

                string outcome = outputWriter.ToString();
                outputWriter.Close();
                writer.Close();

                return outcome;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Interface for NMEACfg instance
    /// </summary>
    public interface INMEACfg
    {
        /// <summary>
        /// Gets or sets port/sentence configuration
        /// </summary>
        CfgSetting Cfg
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the VNIB baud rate
        /// </summary>
        int BaudRate
        {
            set;
        }
  }
}
