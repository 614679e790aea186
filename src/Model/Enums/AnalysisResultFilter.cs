namespace EasyFirewall.Model.Enums
{
    /// <summary>
    /// Filters of the analysis result list; each problem filter has the number of its AnalysisProblemType.
    /// </summary>
    public enum AnalysisResultFilter
    {
        All = 0,
        DuplicateRules = 1,
        InvalidApplicationPath = 2,
        ContradictoryActions = 3
    }
}
