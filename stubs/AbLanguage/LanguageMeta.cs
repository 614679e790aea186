// Stand-in for the AbLanguage library: describes the language file that was loaded.
namespace AbLanguage.Model
{
    /// <summary>Describes a loaded language.</summary>
    public class LanguageMeta
    {
        /// <summary>Creates the description of the language loaded from <paramref name="filePath"/>.</summary>
        public LanguageMeta(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>The file the language was loaded from.</summary>
        public string FilePath { get; }
    }
}
