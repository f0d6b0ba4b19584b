/*
 * One telemetry back end; TelemetryService is built with an array of these, and properties are
 * key-value pairs sent with an exception.
 */
using System;
using System.Collections.Generic;

namespace Jpk.Desktop.Contracts
{
    public interface ITelemetryProvider
    {
        void Initialize();
        void TrackNavigation(string pageName);
        void TrackException(Exception exception, IEnumerable<KeyValuePair<string, string>> properties);
        void TrackUnhandledException(Exception exception, IEnumerable<KeyValuePair<string, string>> properties);
    }
}
