// Stand-in for the AbTelemetry library: telemetry is a remote service, so events are only traced.
using System.Diagnostics;

namespace AbTelemetry
{
    /// <summary>Records telemetry events by tracing them.</summary>
    public static class AbTelemetryFacade
    {
        /// <summary>Traces one event.</summary>
        public static void AddLocalEventTelemetry(string category, string action, string label, double value, bool nonInteractive)
        {
            Trace.WriteLine($"Telemetry: {category} / {action} / {label} = {value}{(nonInteractive ? " (non-interactive)" : string.Empty)}");
        }
    }
}
