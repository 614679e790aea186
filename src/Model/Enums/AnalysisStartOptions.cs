using System;

namespace EasyFirewall.Model.Enums
{
    /// <summary>
    /// Options of an analysis run.
    /// </summary>
    [Flags]
    public enum AnalysisStartOptions
    {
        None = 0,
        ForceRefetchRules = 1,
        NotifyOnChangedResults = 2
    }
}
