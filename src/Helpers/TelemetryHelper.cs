using System;
using AbLog.Commons.Interfaces;

namespace EasyFirewall.Helpers
{
    public static class TelemetryHelper
    {
        public static void RecordEvent(string category, string action, string label = null, double value = 0, bool nonInteractive = false, IAbLog log = null)
        {
            log?.Info($"{category} : {action}{(string.IsNullOrWhiteSpace(label) ? string.Empty : $" : {label}= {value}")}{(nonInteractive ? " [non-interactive]" : string.Empty)}");

            try
            {
#if !DEBUG_WORKAROUND_NO_AB_MONITORING_SEND
                AbTelemetry.AbTelemetryFacade.AddLocalEventTelemetry(category, action, label, value, nonInteractive: nonInteractive);
#endif
            }
            catch (Exception e)
            {
                log?.Error("Error recording telemetry event.", e);
            }
        }
    }
}
