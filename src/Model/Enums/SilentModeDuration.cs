namespace EasyFirewall.Model.Enums
{
    /// <summary>
    /// Durations of the silent mode in minutes.
    /// </summary>
    public enum SilentModeDuration
    {
        TenMinutes = 10,
        ThirtyMinutes = 30,
        OneHour = 60,
        Unlimited = -1
    }
}
