/*
 * Fans each telemetry call out to every injected provider in enumeration order, so this class
 * needs no change to add a provider. Nothing here catches exceptions, so a throwing provider stops
 * the loop and later providers miss that call.
 */
using Jpk.Desktop.Contracts;
using System;
using System.Collections.Generic;

namespace Jpk.Desktop.Client.Services
{
    public class TelemetryService : ITelemetryService
    {
        readonly IEnumerable<ITelemetryProvider> telemetryProviders;

        public TelemetryService(IEnumerable<ITelemetryProvider> telemetryProviders)
        {
            this.telemetryProviders = telemetryProviders;
        }

        public void Initialize()
        {
            foreach (var provider in telemetryProviders)
                provider.Initialize();
        }

        public void TrackNavigation(string pageName)
        {
            foreach (var provider in telemetryProviders)
                provider.TrackNavigation(pageName);
        }

        public void TrackException(Exception exception, IEnumerable<KeyValuePair<string, string>> properties)
        {
            foreach (var provider in telemetryProviders)
                provider.TrackException(exception, properties);
        }

        public void TrackUnhandledException(Exception exception, IEnumerable<KeyValuePair<string, string>> properties)
        {
            // Unhandled exceptions go to each provider's TrackUnhandledException rather than
            // TrackException, with the same property pairs passed unchanged to every provider.
            foreach (var provider in telemetryProviders)
                provider.TrackUnhandledException(exception, properties);
        }
    }
}
