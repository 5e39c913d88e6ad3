/*
 * Settings for one named container: its enable flag, its default outlets for operations and
 * events, and the operations and events it lists.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TelemetryClient.Implementations.Configuration.Model {
    public class TelemetryConfigurationContainer {
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Always overwritten by the top-level ApplicationName when the client is built.
        /// </summary>
        [XmlElement(ElementName = "ApplicationName", IsNullable = true)]
        public string ApplicationName { get; set; }

        /// <summary>
        /// Null means the container inherits the top-level IsEnabled.
        /// </summary>
        [XmlElement(ElementName = "IsEnabled", IsNullable = true)]
        public bool? IsEnabled { get; set; }

        [XmlAttribute("defaultOperationOutlet")]
        public string DefaultOperationOutlet { get; set; }

        [XmlAttribute("defaultEventOutlet")]
        public string DefaultEventOutlet { get; set; }

        [XmlArray]
        [XmlArrayItem(ElementName = "Operation")]
        public List<OperationConfiguration> Operations { get; set; }

        [XmlArray]
        [XmlArrayItem(ElementName = "Event")]
        public List<EventConfiguration> Events { get; set; }

        /// <summary>
        /// Empty lists let TemplateFactory iterate them without null checks when the file omits
        /// Operations or Events.
        /// </summary>
        public TelemetryConfigurationContainer() {
            Operations = new List<OperationConfiguration>();
            Events = new List<EventConfiguration>();

        }
    }
}
