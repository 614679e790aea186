namespace EasyFirewall.Model.Enums
{
    /// <summary>
    /// Groupings of the rule list.
    /// </summary>
    public enum RuleGrouping
    {
        ApplicationName,
        Direction
    }
}
