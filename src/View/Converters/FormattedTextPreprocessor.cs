using System;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace EasyFirewall.View.Converters
{
    [ValueConversion(typeof(string), typeof(string), ParameterType = typeof(string))]
    public class FormattedTextPreprocessor : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // The cast throws for a non-string value.
            var inputString = (string) value;
            var group = parameter?.ToString();

            //if nothing is passed as argument just return the input string unchanced.
            if (string.IsNullOrEmpty(group))
            {
                // With no parameter, the text is returned unchanged, markers included.
                return inputString;
            }

            var result = inputString;

            //If parameter contains multiple groups which should format the text.
            if (group.Contains(","))
            {
                //[s];[s];[s] implementation
                var attributes = group
                    .Split(new [] { ','});
                // Plain [s] markers are numbered by position only when no [s1] appears and their
                // count equals the number of parameters. Otherwise the numbered form is parsed.
                if (!result.Contains("[s1]") && attributes.Length == Regex.Matches(result, @"\[s]").Count)
                {
                    //If there are as many [s] in the format text of the package text itself.
                    int idx = 0;
                    // For example, "[s]a[/s] and [s]b[/s]" with "bold,red" becomes "[s=bold]a[/s]
                    // and [s=red]b[/s]". Closing [/s] tags do not match this pattern.
                    result = Regex.Replace(result, @"\[s]", s =>
                    {
                        //So we replace them by index
                        return string.Format("[s={0}]", idx++);
                    });
                }
                else
                {
                    //[s1];[s2];[s3] implementation

                    //Convert [s1] and [s2] etc into [s=1] [s=2] etc, which is how it is parsed internally,
                    //[s] is unique, but that may not be allowed if there are multiple different fonts in the text.
                    result = Regex.Replace(result, @"\[s](.+?)\[/s]", @"[s=0]$1[/s]");
                    // The backreference requires [sN] to close with the same [/sN].
                    result = Regex.Replace(result, @"\[s(\d+)](.+?)\[/s\1]", @"[s=$1]$2[/s]");
                }

                //We encode the input string with the passed indexes.
                for (int i = 0; i < attributes.Length; i++)
                {
                    var attribute = attributes[i];
                    // Indexes are zero-based, so [s1] takes the second parameter entry and a plain
                    // [s]...[/s] takes the first.
                    result = result.Replace(@"[s=" + i + @"]", @"[s=" + attribute + @"]");
                }
            }
            else
            {
                //If only one [s] is used, then only a [s=1;2] is expected and no original text is used.
                result = result
                    .Replace(@"[s]", @"[s=" + group + @"]");
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
