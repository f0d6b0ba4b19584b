/*
 * Declares what the program reports to telemetry: navigation, and handled and unhandled
 * exceptions, each exception with optional key-value properties. The extension adds a params form
 * of TrackException.
 */
using System;
using System.Collections.Generic;

namespace Jpk.Desktop.Contracts
{
    public interface ITelemetryService
    {
        void Initialize();
        void TrackNavigation(string pageName);
        void TrackException(Exception exception, IEnumerable<KeyValuePair<string, string>> properties);
        void TrackUnhandledException(Exception exception, IEnumerable<KeyValuePair<string, string>> properties);
    }

    public static class TelemetryServiceExtensions
    {
        /// <summary>
        /// Lets callers pass an exception alone, or with single properties.
        /// </summary>
        public static void TrackException(this ITelemetryService telemetryService, Exception exception, params KeyValuePair<string, string>[] properties)
        {
            // When no properties are passed, this sends an empty array, not null.
            telemetryService.TrackException(exception, properties);
        }
    }
}
