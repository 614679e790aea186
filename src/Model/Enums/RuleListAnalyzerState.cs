namespace EasyFirewall.Model.Enums
{
    /// <summary>
    /// How an analysis or resolution run ended.
    /// </summary>
    public enum RuleListAnalyzerState
    {
        Unknown,
        Success,
        Cancelled,
        Error
    }
}
