// Stand-in for the AbLanguage library: describes the language that was loaded.
namespace AbLanguage.Model
{
    /// <summary>Describes a loaded language.</summary>
    public class LanguageMeta
    {
    }
}
