/*
 * Builds a telemetry configuration fluently and turns it into a client that holds one template
 * factory per named container. Each setter edits this builder's configuration and raises a static
 * invalidation flag. Build fills in a default configuration if none was set and returns a static
 * cached client, recreating it only when the flag is raised. TrackEvent and StartOperation send
 * each item to the factory for its container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelemetryClient.Contracts.Factories;
using TelemetryClient.Contracts.Model;
using TelemetryClient.Implementations.Configuration;
using TelemetryClient.Implementations.Configuration.Model;
using TelemetryClient.Implementations.Factories;
using TelemetryClient.Implementations.Logging;
using TelemetryClient.Implementations.Outlets;
using System.Xml.Serialization;
using TelemetryClient.Util;

namespace TelemetryClient.Contracts {
    public class TelemetryClientBuilder {
        private TelemetryConfiguration _configuration = null;
        /// <summary>
        /// Static, so it is shared by every builder: a setter on any builder forces the next Build
        /// on any builder to create a new client.
        /// </summary>
        private static bool _shouldInvalidate = false;
        /// <summary>
        /// Also static, so A.WithApplicationName("x").Build() followed by new
        /// TelemetryClientBuilder().Build() returns the same client, because no setter ran in
        /// between.
        /// </summary>
        private static TelemetryClient _telemetryClient = null;


        public TelemetryClientBuilder LoadConfig(string configFilePath) {
            _shouldInvalidate = true;
            try {
                ConfigurationReader configurationReader = new ConfigurationReader();
                _configuration = configurationReader.Read(configFilePath);
            } catch (Exception e) {
                // The exception is swallowed. _configuration keeps its previous value, and if that
                // is still null, Build substitutes a fresh default.
                Logger.Instance.Error($"Failed to parse configuration file \"{configFilePath}\"; using default configuration; exception: {e}");
            }

            return this;
        }

        public TelemetryClientBuilder WithConfig(TelemetryConfiguration configuration) {
            _shouldInvalidate = true;
            // A null argument is accepted; Build then replaces it with a default configuration.
            _configuration = configuration;
            return this;
        }

        public TelemetryClientBuilder WithTelemetryEnabled(bool isEnabled) {
            _shouldInvalidate = true;
            if (_configuration == null) {
                _configuration = new TelemetryConfiguration();
            }
            _configuration.IsEnabled = isEnabled;
            return this;
        }

        public TelemetryClientBuilder WithApplicationName(string applicationName) {
            _shouldInvalidate = true;
            if (_configuration == null) {
                _configuration = new TelemetryConfiguration();
            }
            _configuration.ApplicationName = applicationName;
            return this;
        }

        public TelemetryClient Build() {
            if (_configuration == null) {
                _configuration = new TelemetryConfiguration();
            }
            // The flag forces only one rebuild; clearing it lets later Build calls reuse the
            // cached client.
            if (_shouldInvalidate) {
                _telemetryClient = null;
            }

            _shouldInvalidate = false;

            return _telemetryClient ?? (_telemetryClient=new TelemetryClient(_configuration));
        }

        /// <summary>
        /// Keeps one ITemplateFactory per container name, always including DefaultContainer, which
        /// Get clones for names it has not seen.
        /// </summary>
        public class TelemetryClient : ITelemetryClient {
            private const string DefaultContainer = "DefaultContainer";
            private readonly IDictionary<string, ITemplateFactory> _templateFactories;

            internal TelemetryClient(TelemetryConfiguration configuration) {

                try {
                    // A container with a null name also counts, since it is keyed as
                    // DefaultContainer below. The passed configuration is modified in place.
                    if (!configuration.Containers.Any(
                        c => c.Name == null || c.Name == DefaultContainer)) {
                        configuration.Containers.Add(new TelemetryConfigurationContainer() {
                            Name = DefaultContainer
                        });
                    }

                    var outletFactories = new OutletFactoriesBuilder()
                    .Build(configuration.Outlets);

                    // A container inherits the top-level IsEnabled only when its own value is
                    // null, but its ApplicationName is always replaced by the top-level value,
                    // even a null one. Every factory gets the same outlet dictionary, so
                    // containers naming one outlet share its Lazy.
                    _templateFactories = configuration.Containers
                        .Select(containerConfig => {
                            containerConfig.IsEnabled = containerConfig.IsEnabled ?? configuration.IsEnabled.ValueOrDefaultFalse();
                            containerConfig.ApplicationName = configuration.ApplicationName;
                            return
                            new
                            {
                                ContainerName = containerConfig.Name ?? DefaultContainer,
                                Tf = new TemplateFactory(containerConfig, outletFactories)
                            };
                        })
                        .ToDictionary(tuple => tuple.ContainerName, tuple => tuple.Tf as ITemplateFactory);
                } catch(Exception e) {
                    // Any failure falls back to a single default factory whose templates all use
                    // TraceOutlet. For example, a null-named container plus one named
                    // DefaultContainer give ToDictionary a duplicate key and end up here.
                    Logger.Instance.Error($"Invalid configuration \"{configuration}\"; using default configuration; exception: {e}");
                    _templateFactories = new Dictionary<string, ITemplateFactory> {
                        { DefaultContainer, new TemplateFactory() }
                    };
                }
            }

            public ITemplateFactory Get(string containerName = null) {
                if (containerName == null) {
                    containerName = DefaultContainer;
                }

                // The clone is stored, so calling Get("Billing") twice returns one factory that
                // shares the default factory's outlets and has a copy of its implicit properties.
                if (!_templateFactories.ContainsKey(containerName)) {
                    _templateFactories[containerName] = _templateFactories[DefaultContainer].Clone();
                }

                return _templateFactories[containerName];
            }

            public void TrackEvent(TelemetryEvent telemetryEvent) {
                if (telemetryEvent==null) {
                    return;
                }

                var tf = Get(telemetryEvent.Container);

                // The whole event object becomes the value of an inline property whose name is "".
                var rootProperty = tf.Property<object>("", true);

                tf.Event(telemetryEvent.Name, telemetryEvent.Container)
                .Emit(
                    ev => {
                        ev.Properties.Set(rootProperty, telemetryEvent);
                    });
            }


            public IOperation StartOperation(TelemetryOperation telemetryOperation) {
                if (telemetryOperation==null) {
                    // Callers must handle a null result for a null operation.
                    return null;
                }
                var tf = Get(telemetryOperation.Container);
                return tf.Operation(telemetryOperation.Name, telemetryOperation.Container)
                .New(telemetryOperation);
            }
        }
    }
}
