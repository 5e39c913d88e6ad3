/*
 * One Operation entry; a null outlet falls back to the container's defaultOperationOutlet.
 */
using System.Xml.Serialization;

namespace TelemetryClient.Implementations.Configuration.Model {
    public class OperationConfiguration {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("outlet")]
        public string Outlet { get; set; }
    }
}
