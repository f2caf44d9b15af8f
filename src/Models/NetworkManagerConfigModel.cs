/*
 * Maps the root element of an NM.xml file for XmlSerializer. The type and ver values are root
 * attributes, and each section is an optional child element that stays null when the file lacks
 * it.
 */
using System.Xml.Serialization;

namespace MultiSensorSetupWizard.Models
{
	/// <summary>
	/// Network Manager Configuration XML Model.
	/// </summary>
	[XmlRoot("NM_Serv")]
    public class NetworkManagerConfigModel
    {
        /// <summary>
        /// NetworkManagerConfigurationService compares this value with its MultiSensor type string
        /// when choosing which instance may hold a device.
        /// </summary>
        [XmlAttribute("type")]
        public string? Type { get; set; }
        [XmlAttribute("ver")]
        public string? Version { get; set; }

        [XmlElement("SMS")]
        public SMS? SMS { get; set; }
        [XmlElement("UCM")]
        public UCM? UCM { get; set; }
        [XmlElement("XBAR")]
        public XBAR? XBAR { get; set; }
        [XmlElement("LOGGING")]
        public LOGGING? LOGGING { get; set; }
        [XmlElement("NIU")]
        public NIU? NIU { get; set; }
        [XmlElement("NODES")]
        public NODES? NODES { get; set; }
    }
}
