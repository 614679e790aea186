/*
 * Describes a listed application: its path, its name, an icon taken from the file, and the time it
 * was first listed, with a localized "since" text. The constructor reads the icon, stamps the
 * current time, builds the text and subscribes to language changes so the text is rebuilt in the
 * new language. Dispose removes that subscription, which otherwise keeps the instance referenced
 * from the static language object.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AbDefault;
using AbLanguage.Interface;
using AbLanguage.Model;

namespace EasyFirewall.Model
{
    public class ProcessInformation : IDisposable
    {
        public string FullPath { get; }
        public ImageSource ApplicationIcon { get; }
        public string ApplicationName { get; }
        public DateTime ListedSince { get; private set; }

        public string ListedSinceString { get; private set; }

        public ProcessInformation(string fullPath, string applicationName)
        {
            FullPath = fullPath;
            ApplicationName = applicationName;
            ApplicationIcon = GetApplicationIcon();

            ListedSince = DateTime.Now;
            SetListedSinceString();

            AbstractApplication.Language.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Stops following the language when the entry is no longer listed.
        /// </summary>
        public void Dispose()
        {
            AbstractApplication.Language.LanguageChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(LanguageMeta newLanguage)
        {
            SetListedSinceString();
        }

        private void SetListedSinceString()
        {
            // The translated text is the format string, and the short time of ListedSince (pattern
            // "t") is its only argument. So the time itself stays fixed and only the wording
            // follows the language.
            ListedSinceString = string.Format(
                AbstractApplication.Language.GetTranslation("EasyFirewall.Dashboard.ActiveConnections.Since"),
                ListedSince.ToString("t"));
        }

        private ImageSource GetApplicationIcon()
        {
            BitmapFrame imageSource = null;
            // A path that does not exist yields a null icon instead of an exception.
            if (File.Exists(FullPath))
            {
                using (Icon icon = Icon.ExtractAssociatedIcon(FullPath))
                using (Bitmap bmp = icon.ToBitmap())
                {
                    MemoryStream memory = new MemoryStream();
                    bmp.Save(memory, ImageFormat.Png);
                    // Save leaves the stream at its end, so rewinding it lets BitmapFrame read the
                    // PNG from the start.
                    memory.Position = 0;
                    imageSource = BitmapFrame.Create(memory);
                }
            }

            return imageSource;
        }

        public override string ToString()
        {
            return $"{typeof(ProcessInformation)} {ApplicationName}: {FullPath} listed since {ListedSince}";
        }

    }
}
