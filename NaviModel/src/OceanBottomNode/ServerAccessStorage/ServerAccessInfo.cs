/*
 * Holds the address, port, user name and password for one server and maps them to XML attributes.
 * The IP address and the save time are written through string properties, because the serializer
 * handles them only as text.
 */
using System.Net;
using System.Xml.Serialization;
using System;

namespace NaviModel.OceanBottomNode.ServerAccessStorage
{
    public class ServerAccessInfo
    {
        [XmlIgnore]
        public IPAddress ServerAddress { get; set; }

        /// <summary>
        /// Needed for serializing the IPAddress since XmlSerializer doesn't handle the IPAddress class.
        /// </summary>
        [XmlAttribute("ServerAddress")]
        public string ServerAddressForXml
        {
            get { return ServerAddress.ToString(); }
            // Null or empty text gives a null address. Any other text goes through
            // IPAddress.Parse, which throws on text that is not a valid address.
            set { ServerAddress = string.IsNullOrEmpty(value) ? null : IPAddress.Parse(value); }
        }

        [XmlAttribute("Port")]
        public int Port { get; set; }

        [XmlAttribute("u")]
        public string User { get; set; }

        [XmlAttribute("p")]
        public string Password { get; set; }

        [XmlIgnore]
        public DateTime LastSaved = DateTime.MinValue;

        [XmlAttribute("LastSaved")]
        public string SerializationTimeForXml
        {
            // Each serialization writes the current clock time in round-trip ("o") format, not the
            // LastSaved value. On reading, that text is parsed back into LastSaved.
            get { return DateTime.Now.ToString("o"); }
            // If the text cannot be parsed, TryParse sets LastSaved to DateTime.MinValue.
            set { DateTime.TryParse(value, out LastSaved); }
        }

        /// <summary>
        /// Satisfy the XmlSerializer class by only having a parameterless constructor
        /// </summary>
        public ServerAccessInfo() { }

        public ServerAccessInfo(ServerAccessInfo src)
        {
            // A new IPAddress is built from the source's bytes, so the copy does not share the
            // address object with the source.
            ServerAddress = new IPAddress(src.ServerAddress.GetAddressBytes());
            Port = src.Port;
            User = src.User;
            Password = src.Password;
            LastSaved = src.LastSaved;
        }
    }
}
