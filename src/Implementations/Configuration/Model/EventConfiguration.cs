/*
 * One Event entry; a null outlet makes TemplateFactory use the container's defaultEventOutlet.
 */
using System.Xml.Serialization;

namespace TelemetryClient.Implementations.Configuration.Model {
    public class EventConfiguration {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("outlet")]
        public string Outlet { get; set; }
    }
}
