namespace EasyFirewall.Model.Enums
{
    /// <summary>
    /// The steps of the rule creation wizard, in order; the number is the tab index.
    /// </summary>
    public enum RuleCreationStep
    {
        Welcome,
        Application,
        Direction,
        ProtocolAndPorts,
        Profiles,
        Finalize
    }
}
