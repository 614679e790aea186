namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Lets the user pick a file.
    /// </summary>
    public interface IFileSelector
    {
        /// <summary>
        /// Shows a file dialog; returns the chosen path or null.
        /// </summary>
        string SelectFile(string titleResKey, string filterNameResKey, string previousFilePath = null, string extension = null, params object[] formatArgs);
    }
}
