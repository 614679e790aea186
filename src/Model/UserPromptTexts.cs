using AbLanguage.Interface;

namespace EasyFirewall.Model
{
    /// <summary>
    /// The texts of a user prompt: title, message and button captions.
    /// </summary>
    public class UserPromptTexts
    {
        /// <summary>
        /// Prefix of relative resource keys (keys starting with '.').
        /// </summary>
        private const string _resourcePrefix = "EasyFirewall.Prompt";

        /// <summary>
        /// The title.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// The message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The caption of the OK button.
        /// </summary>
        public string OkText { get; }

        /// <summary>
        /// The caption of the Yes button.
        /// </summary>
        public string YesText { get; }

        /// <summary>
        /// The caption of the No button.
        /// </summary>
        public string NoText { get; }

        /// <summary>
        /// The caption of the Cancel button.
        /// </summary>
        public string CancelText { get; }

        /// <summary>
        /// Creates the texts; a caption left null is the translation of ".Buttons.&lt;Button&gt;".
        /// </summary>
        public UserPromptTexts(string title, string message, string okText = null, string yesText = null, string noText = null, string cancelText = null, ILanguage language = null)
        {
            Title = title;
            Message = message;
            OkText = okText ?? Translate(language, ".Buttons.Ok");
            YesText = yesText ?? Translate(language, ".Buttons.Yes");
            NoText = noText ?? Translate(language, ".Buttons.No");
            CancelText = cancelText ?? Translate(language, ".Buttons.Cancel");
        }

        /// <summary>
        /// Builds the texts from the keys baseResourceKey + ".Title" and + ".Message"; the message is formatted with args.
        /// </summary>
        public static UserPromptTexts FromBaseResource(string baseResourceKey, ILanguage language, string okText = null, string yesText = null, string noText = null, string cancelText = null, params object[] args)
        {
            return FromResources(baseResourceKey + ".Title", baseResourceKey + ".Message", language, okText, yesText, noText, cancelText, args);
        }

        /// <summary>
        /// Builds the texts from a title key and a message key; the message is formatted with args.
        /// </summary>
        public static UserPromptTexts FromResources(string titleKey, string messageKey, ILanguage language, string okText = null, string yesText = null, string noText = null, string cancelText = null, params object[] args)
        {
            return new UserPromptTexts(Translate(language, titleKey), GetFormattedTextFromResource(language, messageKey, args), okText, yesText, noText, cancelText, language);
        }

        /// <summary>
        /// Returns the translation of the key, formatted with args.
        /// </summary>
        public static string GetFormattedTextFromResource(ILanguage language, string key, params object[] args)
        {
            return string.Format(Translate(language, key), args);
        }

        /// <summary>
        /// Translates a relative or absolute key; a missing translation gives the key itself.
        /// </summary>
        private static string Translate(ILanguage language, string key)
        {
            key = key.StartsWith('.') ? _resourcePrefix + key : key;
            return language?.GetTranslation(key) ?? key;
        }
    }
}
