namespace EasyFirewall.Model.Enums
{
    /// <summary>
    /// The kind of a user prompt, which picks its icon.
    /// </summary>
    public enum UserPromptType
    {
        Neutral,
        Confirmation,
        Info,
        Warning,
        Error,
        Custom
    }
}
