namespace EasyFirewall.Model.Enums
{
    /// <summary>
    /// The main views; the number is the index in the menu.
    /// </summary>
    public enum EasyFirewallView
    {
        DashboardView = 0,
        RuleListView = 1,
        AnalysisListView = 2,
        HelpView = 3,
        SettingsView = 4,
        DeveloperView = 5
    }
}
