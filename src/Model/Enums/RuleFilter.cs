namespace EasyFirewall.Model.Enums
{
    /// <summary>
    /// Filters of the rule list.
    /// </summary>
    public enum RuleFilter
    {
        All,
        Allowed,
        Blocked
    }
}
