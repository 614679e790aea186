using System;
using System.Windows.Threading;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Model;
using Microsoft.Win32;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;

namespace EasyFirewall.Services
{
    /// <summary>
    /// Provides a concrete implementation of <see cref="IFileSelector"/> that displays an 
    /// <see cref="OpenFileDialog"/> to the user, supports file type filtering, and restores
    /// initial directories or file names based on a prior selection.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This service encapsulates all file selection logic for the application, ensuring a consistent
    /// user experience while centralizing behavior such as:
    /// </para>
    /// 
    /// <list type="bullet">
    ///     <item>Resolving the appropriate file extension from an existing selection.</item>
    ///     <item>Applying localized filter names using a language provider.</item>
    ///     <item>Restoring prior dialog states including file name and directory.</item>
    ///     <item>Ensuring the dialog executes on the UI thread via a <see cref="Dispatcher"/>.</item>
    /// </list>
    /// </remarks>
    public class FileSelectorService : IFileSelector
    {

        private readonly Dispatcher _dispatcher;
        private readonly ILanguage _language;
        private readonly IAbLog _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSelectorService"/> class.
        /// </summary>
        /// <param name="dispatcher">The WPF dispatcher used to ensure dialog execution on the UI thread.</param>
        /// <param name="language">A language provider used to retrieve localized filter labels.</param>
        /// <param name="log">The logging abstraction for recording errors or diagnostic output.</param>
        public FileSelectorService(Dispatcher dispatcher, ILanguage language, IAbLog log)
        {
            _dispatcher = dispatcher;
            _language = language;
            _log = log;
        }


        /// <inheritdoc/>
        public string SelectFile(string titleResKey, string filterNameResKey, 
            string previousFilePath = null, string extension = null,
            params object[] formatArgs)
        {
            // If extension is null, the previous path's extension is taken, or ".exe" if it has none.
            extension ??= System.IO.Path.GetExtension(previousFilePath) is { Length: > 0 } previousExtension ? previousExtension : ".exe";

            string titleTemplate = _language.GetTranslation(titleResKey);
            // formatArgs fill the placeholders of the translated title; a template with more
            // placeholders than arguments makes string.Format throw.
            string title = string.Format(titleTemplate, formatArgs);
            // The filter takes the form "label|*.ext". With an empty extension the pattern becomes
            // "*".
            string filter = _language.GetTranslation(filterNameResKey) + "|*" + extension;
            // OpenFileDialog must run on the UI thread, so the call is marshalled and blocks until
            // the dialog closes.
            return _dispatcher.Invoke(() => CreateAndShowFileOpenDialog(previousFilePath, extension, title, filter));
        }

        /// <summary>
        /// Constructs and displays an <see cref="OpenFileDialog"/> configured according to the
        /// specified file extension, title, filter, and optional previously selected path.
        /// </summary>
        /// <param name="previousFilePath">
        /// A previously selected full file path. If the file still exists, the dialog restores both
        /// its name and initial directory. If the file has moved or been renamed, the dialog restores
        /// only its name and attempts to use the closest existing parent directory.
        /// </param>
        /// <param name="extension">
        /// The file extension (including the leading dot) used to restrict selectable file types.
        /// Defaults to ".exe" if not provided or not present on the previous path.
        /// </param>
        /// <param name="title">The localized title to display in the dialog window header.</param>
        /// <param name="filter">The filter string defining allowed file types (e.g., "*.exe").</param>
        /// <returns>
        /// The full path of the selected file, or <c>null</c> if the user cancelled the operation
        /// or if an unexpected error occurred while attempting to show the dialog.
        /// </returns>
        private string CreateAndShowFileOpenDialog(string previousFilePath, string extension, string title, string filter)
        {
            try
            {
                // Configure open file dialog
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Title = title;
                dlg.Filter = filter;
                dlg.DefaultExt = extension;
                // Only an existing file can be chosen, so a returned path always pointed to a real
                // file when it was picked.
                dlg.CheckFileExists = true;
                dlg.Multiselect = false;
                // Puts the working directory back after the dialog closes, so later relative paths
                // are not affected.
                dlg.RestoreDirectory = true; // In case of file selection dialog.
                if (previousFilePath != null)
                {
                    bool fileExists = System.IO.File.Exists(previousFilePath);
                    if (fileExists) 
                    {
                        // If the previous filepath still exists, we can precisely restore state.
                        dlg.FileName = previousFilePath;
                    }
                    else
                    {
                        // If the file was moved or renamed we try to restore as much as possible.
                        string directory = PathHelper.GetExistingParentDirectory(previousFilePath);
                        string fileName = System.IO.Path.GetFileName(previousFilePath);
                        dlg.FileName = fileName;
                        dlg.InitialDirectory = directory;
                    }
                }

                // ShowDialog returns null or false on cancel; only true counts as a choice.
                bool? result = dlg.ShowDialog();

                // Process open file dialog box results
                if (result == true)
                {
                    // Open document
                    return dlg.FileName;
                }

            }
            catch (Exception ex) // Catch any unforeseen error
            {
                // Errors are logged and swallowed, so the caller gets null for both a failure and
                // a cancel.
                _log?.Error("Unexpected error while trying to show OpenFileDialog.", ex);
            }

            return null;
        } // End of CreateAndShowFileOpenDialog
    }
}
