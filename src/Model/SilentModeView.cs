namespace EasyFirewall.Model
{
    /// <summary>
    /// Names of the views of the silent mode widget.
    /// </summary>
    public static class SilentModeView
    {
        /// <summary>
        /// Choosing a duration.
        /// </summary>
        public const string DurationSelector = "DurationSelector";

        /// <summary>
        /// Counting down a timed silent mode.
        /// </summary>
        public const string CountDown = "CountDown";

        /// <summary>
        /// Silent mode without time limit.
        /// </summary>
        public const string Unlimited = "Unlimited";
    }
}
