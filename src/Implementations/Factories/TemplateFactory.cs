/*
 * Hands out operation and event templates for one container, caching one template per name. Each
 * template is bound to a lazily created outlet and a shared list of implicit properties. The
 * configured constructor registers ApplicationName and Environment properties. When the container
 * is enabled, it pre-registers templates for the listed names and resolves the two default
 * outlets; when disabled, both defaults become NullOutlet. Names requested later get an on-demand
 * template with the matching default outlet, and the parameterless constructor sends everything to
 * TraceOutlet.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using TelemetryClient.Contracts.Factories;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Contracts.Properties;
using TelemetryClient.Contracts.Templates;
using TelemetryClient.Implementations.Configuration.Model;
using TelemetryClient.Implementations.Flatteners;
using TelemetryClient.Implementations.Outlets;
using TelemetryClient.Implementations.Properties;
using TelemetryClient.Util;
using System;
using Env = TelemetryClient.Implementations.Properties.EnvironmentProperties;

namespace TelemetryClient.Implementations.Factories {
    internal class TemplateFactory : ITemplateFactory {
        private const string DefaultContainer = "DefaultContainer";

        /// <summary>
        /// Lazy, so an outlet is constructed only when a template first uses it; several templates
        /// and factories may hold the same Lazy.
        /// </summary>
        private Lazy<IOutlet> _defaultOperationOutlet;
        private Lazy<IOutlet> _defaultEventOutlet;
        private readonly Dictionary<string, OperationTemplate> _operationCache = new Dictionary<string, OperationTemplate>();
        private readonly Dictionary<string, EventTemplate> _eventCache = new Dictionary<string, EventTemplate>();
        /// <summary>
        /// Templates receive a function that reads this field, not a copy, so properties registered
        /// after a template exists are still reachable through it.
        /// </summary>
        private readonly List<IImplicitProperty> _implicitProperties = new List<IImplicitProperty>();

        internal TemplateFactory() {
            // Both defaults share one Lazy TraceOutlet; unlike the configured constructor, this
            // one registers no Environment property.
            _defaultOperationOutlet = _defaultEventOutlet = new Lazy<IOutlet>(() => new TraceOutlet(null));
            SetApplicationNameProperty();
        }

        internal TemplateFactory(TelemetryConfigurationContainer telemetryConfigurationContainer, IReadOnlyDictionary<string, Lazy<IOutlet>> outletInstances) {
            var telemetryEnabled = telemetryConfigurationContainer.IsEnabled.ValueOrDefaultFalse();
            SetApplicationNameProperty(telemetryConfigurationContainer.ApplicationName);
            SetEnvironmentProperties();

            // When disabled, no templates are registered, so every template is made on demand with
            // the NullOutlet defaults.
            if (telemetryEnabled) {
                RegisterOperationTemplates(telemetryConfigurationContainer, outletInstances);
                RegisterEventTemplates(telemetryConfigurationContainer, outletInstances);
                RegisterDefaultOutlets(telemetryConfigurationContainer, outletInstances);
            } else {
                RegisterNullDefaultOutlets();
            }
        }

        /// <summary>
        /// Used by Clone. Outlets are shared with the source, the property list is copied so later
        /// registrations on either side stay separate, and both caches start empty.
        /// </summary>
        private TemplateFactory(Lazy<IOutlet> defaultOperationOutlet, Lazy<IOutlet> defaultEventOutlet, IEnumerable<IImplicitProperty> implicitProperties) {
            _defaultOperationOutlet = defaultOperationOutlet;
            _defaultEventOutlet = defaultEventOutlet;
            _implicitProperties = new List<IImplicitProperty>(implicitProperties);
        }

        private void RegisterOperationTemplates(TelemetryConfigurationContainer telemetryConfigurationContainer, IReadOnlyDictionary<string, Lazy<IOutlet>> outletsLazyInit) {
            telemetryConfigurationContainer.Operations.ForEach(operation => {
                var outletUsed = operation.Outlet ?? telemetryConfigurationContainer.DefaultOperationOutlet;
                // An entry with neither its own outlet nor a container default is skipped and
                // later built on demand with the default outlet, which is then TraceOutlet. A
                // repeated name keeps the last entry.
                if (outletUsed != null) {
                    _operationCache[operation.Name] = new OperationTemplate(operation.Name, telemetryConfigurationContainer.Name, outletsLazyInit[outletUsed],
                        () => _implicitProperties);
                }
            });
        }

        private void RegisterEventTemplates(TelemetryConfigurationContainer telemetryConfigurationContainer, IReadOnlyDictionary<string, Lazy<IOutlet>> outletsLazyInit) {
            telemetryConfigurationContainer.Events.ForEach(telemetryEvent => {
                var outletUsed = telemetryEvent.Outlet ?? telemetryConfigurationContainer.DefaultEventOutlet;
                if (outletUsed != null) {
                    _eventCache[telemetryEvent.Name] = new EventTemplate(telemetryEvent.Name,
                        telemetryConfigurationContainer.Name,
                        outletsLazyInit[outletUsed],
                        () => _implicitProperties);
                }
            });
        }

        private void RegisterDefaultOutlets(TelemetryConfigurationContainer configContainer, IReadOnlyDictionary<string, Lazy<IOutlet>> outletInstances) {
            // If neither default name resolves, both defaults point to this one Lazy TraceOutlet;
            // an unknown name falls back here through TryGetValue.
            var defaultOutlet =
                new Lazy<IOutlet>(() => new TraceOutlet(null));

            if (configContainer.DefaultOperationOutlet != null &&
                outletInstances.TryGetValue(configContainer.DefaultOperationOutlet, out var op)) {
                _defaultOperationOutlet = op;
            } else {
                _defaultOperationOutlet = defaultOutlet;
            }

            if (configContainer.DefaultEventOutlet != null &&
                outletInstances.TryGetValue(configContainer.DefaultEventOutlet, out var ev)) {
                _defaultEventOutlet = ev;
            } else {
                _defaultEventOutlet = defaultOutlet;
            }
        }

        private void RegisterNullDefaultOutlets() {
            _defaultEventOutlet = _defaultOperationOutlet =
                new Lazy<IOutlet>(() => new NullOutlet());
        }

        private void SetApplicationNameProperty(string applicationName = null) {
            // Resolved once here: the given name, else the entry assembly's name, else Unknown
            // when there is no entry assembly.
            string appName = applicationName ??
                             Assembly.GetEntryAssembly()?.GetName().Name ??
                             "Unknown";
            RegisterImplicitProperty("ApplicationName", () => appName);
        }

        private void SetEnvironmentProperties() {
            // The provider reads Env.Instance on each call rather than capturing it now.
            RegisterImplicitProperty("Environment", () => Env.Instance);
        }

        #region ITemplateFactory

        public OperationTemplate Operation(string name) {
            return Operation(name, DefaultContainer);
        }

        public OperationTemplate Operation(string name, string container) {
            // The cache is keyed by name only. container matters just when the template is first
            // created, so a later call with another container gets that first template.
            if (!_operationCache.ContainsKey(name)) {
                _operationCache[name] = new OperationTemplate(name, container, _defaultOperationOutlet, () => _implicitProperties);
            }

            return _operationCache[name];
        }

        public EventTemplate Event(string name) {
            return Event(name, DefaultContainer);
        }

        public EventTemplate Event(string name, string container) {
            if (!_eventCache.ContainsKey(name)) {
                _eventCache[name] = new EventTemplate(name, container, _defaultEventOutlet, () => _implicitProperties);
            }

            return _eventCache[name];
        }

        public IProperty Property(string name) {
            // Creates a new property on every call; nothing is cached.
            return new Property(name, new JsFlattner());
        }

        public IProperty<T> Property<T>(string name, bool inline = false) {
            return new Property<T>(name, new JsFlattener<T>(inline));
        }

        public void RegisterImplicitProperty<T>(string name, Func<T> provider, bool inline = false) {
            // There is no name check, so registering a name twice adds two entries.
            _implicitProperties.Add(new ImplicitProperty<T>(name, provider, inline));
        }

        public ITemplateFactory Clone() {
            // The clone shares the default outlets but not the named templates, so a name
            // pre-registered here with its own outlet uses the default outlet in the clone.
            return new TemplateFactory(_defaultOperationOutlet, _defaultEventOutlet, _implicitProperties);
        }

        #endregion ITemplateFactory
    }
}
