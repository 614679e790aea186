namespace EasyFirewall.Model.Enums
{
    /// <summary>
    /// The kinds of problems the rule analyzers find (same numbers as AnalysisResultFilter).
    /// </summary>
    public enum AnalysisProblemType
    {
        DuplicateRules = 1,
        InvalidApplicationPath = 2,
        ContradictoryActions = 3
    }
}
