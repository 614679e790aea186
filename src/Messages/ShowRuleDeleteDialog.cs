namespace EasyFirewall.Messages
{
    /// <summary>
    /// Asks to show or hide the overlay shown while rules are deleted.
    /// </summary>
    public class ShowRuleDeleteDialog
    {
    }
}
