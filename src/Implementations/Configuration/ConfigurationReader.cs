/*
 * Reads an XML telemetry configuration whose Outlets entries are polymorphic and whose outlet
 * settings classes carry no XML attributes. Read first scans the file for outletType names and
 * adds the built-in console and file outlets. It takes each outlet class's single constructor
 * parameter type as that outlet's settings type. It then builds XmlSerializer overrides that map
 * each settings type to an element under Outlets and turn its own properties into XML attributes
 * or elements. A second pass over the file deserializes it, and exceptions from any step reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Implementations.Configuration.Model;
using TelemetryClient.Implementations.Logging;
using TelemetryClient.Implementations.Outlets;
using TelemetryClient.Util;

namespace TelemetryClient.Implementations.Configuration {
    public class ConfigurationReader {
        public TelemetryConfiguration Read(string fileName) {
            // Single throws unless each outlet class has exactly one public constructor with
            // exactly one parameter. Union drops a built-in type that the file also names.
            var outletConfigTypes = GetOutletTypeNames(fileName)
                .Select(typename => Type.GetType(typename))
                .Union(GetBuiltinOutletTypes())
                .Distinct()
                .Select(outletType => outletType.GetConstructors().Single().GetParameters().Single().ParameterType)
                .ToList();

            // One array item per settings type lets the serializer pick the concrete
            // OutletConfiguration subclass from each child element's name.
            XmlAttributes xmlAttributes = new XmlAttributes();
            outletConfigTypes.ToList()
                .ForEach(
                    configType => {
                        // The element name is the configuration class name minus "Configuration",
                        // so FileOutletConfiguration is written as <FileOutlet>.
                        xmlAttributes.XmlArrayItems.Add(new XmlArrayItemAttribute(MakeConfigType(configType.Name), configType));
                    });

            XmlAttributeOverrides outletAttrOverrides = new XmlAttributeOverrides();
            // This override replaces the attributes declared on TelemetryConfiguration.Outlets, so
            // the array keeps the default element name Outlets.
            outletAttrOverrides.Add(typeof(TelemetryConfiguration), "Outlets", xmlAttributes);

            var alreadyDone = new HashSet<Type>();
            outletConfigTypes.ToList()
                .ForEach(
                    configType => {
                        AddXmlPropertyAttributesForTypeWithDuplicateDetection(configType, outletAttrOverrides, alreadyDone);
                    });

            var serializer = new XmlSerializer(
                typeof(TelemetryConfiguration), 
                outletAttrOverrides);
            // The file is opened a second time, after GetOutletTypeNames has closed it.
            using (var reader = new StreamReader(fileName))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })) {
                var configuration = (TelemetryConfiguration) serializer.Deserialize(xmlReader);
                return configuration;
            }
        }

        private string MakeConfigType(string configTypeName) {
            // The length check leaves a name that is exactly Configuration unchanged rather than
            // emptying it.
            if (configTypeName.EndsWith("Configuration") && configTypeName.Length > "Configuration".Length) {
                return configTypeName.Substring(0, configTypeName.Length - "Configuration".Length);
            }

            return configTypeName;
        }

        /// <summary>
        /// The set stops recursion on types already visited, including cyclic property types; Read
        /// shares one set across all outlet configuration types, so each type is overridden once.
        /// </summary>
        private void AddXmlPropertyAttributesForTypeWithDuplicateDetection(Type type, XmlAttributeOverrides attrOverrides, HashSet<Type> alreadyDone) {
            if (alreadyDone.Contains(type)) {
                return;
            }

            alreadyDone.Add(type);

            // Only properties declared on the type itself get overrides, so inherited ones such as
            // OutletConfiguration.Name keep their own name attribute.
            type.GetProperties()
                .Where(property => property.DeclaringType == type)
                .ToList()
                .ForEach(
                    cp => {
                        // Scalar properties become camel-cased XML attributes, so a property Path
                        // is read from path="...". Everything else becomes a child element whose
                        // type is processed recursively.
                        if (IsPrimitive(cp.PropertyType)) {
                            var propertyAttributes = new XmlAttributes();
                            propertyAttributes.XmlAttribute = new XmlAttributeAttribute(CamelCase(cp.Name));
                            attrOverrides.Add(type, cp.Name, propertyAttributes);
                        } else {
                            var propertyAttributes = new XmlAttributes();
                            propertyAttributes.XmlElements.Add(new XmlElementAttribute());
                            attrOverrides.Add(type, cp.Name, propertyAttributes);
                            AddXmlPropertyAttributesForTypeWithDuplicateDetection(cp.PropertyType, attrOverrides, alreadyDone);
                        }
                    });
        }

        internal static bool IsPrimitive(Type t) {
            // Counts as scalar the CLR primitives plus string, DateTime, TimeSpan and decimal;
            // enums and nullables do not qualify.
            return t.IsPrimitive ||
                   new Type[] {
                       typeof(string),
                       typeof(DateTime),
                       typeof(TimeSpan),
                       typeof(decimal)
                   }.Contains(t);
        }

        internal static string CamelCase(string propertyName) {
            // Only the first character is lowered, so URL becomes uRL; an empty name is returned
            // unchanged.
            if (propertyName.Length == 0) {
                return propertyName;
            }

            var characters = propertyName.ToCharArray();
            characters[0] = char.ToLower(characters[0]);
            return new string(characters);
        }

        private IEnumerable<string> GetOutletTypeNames(string fileName) {
            using (var reader = new StreamReader(fileName))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })) {
                // Throws when the configuration root or its Outlets element is missing, since
                // Element then returns null. Children without outletType are skipped; the
                // built-ins are added regardless.
                return XDocument.Load(xmlReader)
                    .Element("configuration")
                    .Element("Outlets")
                    .Elements()
                    .Select(outletItem => outletItem.Attribute("outletType"))
                    .Select(outletDefinition => outletDefinition?.Value)
                    .Where(outletDefinitionType => outletDefinitionType != null)
                    .Distinct()
                    .ToList();
            }
        }

        private IEnumerable<Type> GetBuiltinOutletTypes() {
            return new[] {
                typeof(ConsoleOutlet),
                typeof(FileOutlet)
            };
        }
    }
}
