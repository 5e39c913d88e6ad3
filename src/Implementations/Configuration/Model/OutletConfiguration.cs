/*
 * Abstract base for outlet settings; ConfigurationReader picks subclasses by element name.
 */
using System.Xml.Serialization;

namespace TelemetryClient.Implementations.Configuration.Model {
    public abstract class OutletConfiguration {
        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
