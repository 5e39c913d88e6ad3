/*
 * Root of the configuration file, read from a configuration element. XmlSerializer runs the
 * constructor first, so elements absent from the file keep these defaults.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets;

namespace TelemetryClient.Implementations.Configuration.Model {
    [XmlRoot(ElementName = "configuration")]
    public class TelemetryConfiguration {
        private const string DefaultContainer = "DefaultContainer";

        [XmlArray("TelemetryContainers")]
        [XmlArrayItem(ElementName = "TelemetryContainer")]
        public List<TelemetryConfigurationContainer> Containers { get; set; }

        [XmlArray]
        public List<OutletConfiguration> Outlets { get; set; }
        
        [XmlElement(ElementName = "IsEnabled", IsNullable = true)]
        public bool ? IsEnabled { get; set; }

        [XmlElement(ElementName = "ApplicationName")]
        public string ApplicationName { get; set; }
        
        public TelemetryConfiguration() {
            // Without an IsEnabled element telemetry stays enabled; an empty Containers list makes
            // the client add DefaultContainer itself.
            IsEnabled = true;
            Outlets = new List<OutletConfiguration>();
            Containers = new List<TelemetryConfigurationContainer>();
        }
    }
}
