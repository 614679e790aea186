/*
 * Extension methods that let callers show an alert or ask for confirmation from plain title and
 * message strings or from resource keys, instead of building a UserPromptTexts themselves. Each
 * method first takes a language from the service itself, wraps its inputs in UserPromptTexts with
 * that language, and forwards them with the prompt type to the matching IUserPromptService member,
 * returning that task unchanged.
 */
using AbLanguage.Interface;
using EasyFirewall.Interfaces;
using EasyFirewall.Model;
using EasyFirewall.Model.Enums;
using System.Threading.Tasks;

namespace EasyFirewall.Helpers
{
    public static class UserPromptServiceHelper
    {
        public static Task ShowAlert(this IUserPromptService userPromptService, string title, string message, UserPromptType promptType = UserPromptType.Neutral)
        {
            var language = GetLanguage(userPromptService);
            // The title and message are used as given; language is passed by name so the
            // constructor's other parameters keep their defaults.
            return userPromptService.ShowAlert(new UserPromptTexts(title, message, language: language), promptType);
        }

        public static Task ShowAlertFromResource(this IUserPromptService userPromptService, string baseResourceKey, UserPromptType promptType = UserPromptType.Neutral, params object[] args)
        {
            var language = GetLanguage(userPromptService);
            // A single base key yields both texts; the four nulls fill the factory's parameters
            // between language and args.
            return userPromptService.ShowAlert(UserPromptTexts.FromBaseResource(baseResourceKey, language, null, null, null, null, args), promptType);
        }

        public static Task ShowAlertFromResources(this IUserPromptService userPromptService, string titleResourceKey, string messageResourceKey, UserPromptType promptType = UserPromptType.Neutral, params object[] args)
        {
            var language = GetLanguage(userPromptService);
            // Title and message come from two separate keys, and args are handed on to the
            // factory.
            return userPromptService.ShowAlert(UserPromptTexts.FromResources(titleResourceKey, messageResourceKey, language, null, null, null, null, args), promptType);
        }

        public static Task<bool?> AskUserToConfirm(this IUserPromptService userPromptService, string title, string message, bool allowCancel = false, UserPromptType promptType = UserPromptType.Confirmation)
        {
            var language = GetLanguage(userPromptService);
            // allowCancel is forwarded as is, and the result is the service's own bool? answer.
            return userPromptService.AskUserToConfirm(new UserPromptTexts(title, message, language: language), allowCancel, promptType);
        }

        public static Task<bool?> AskUserToConfirmFromResource(this IUserPromptService userPromptService, string baseResourceKey, bool allowCancel = false, UserPromptType promptType = UserPromptType.Confirmation, params object[] args)
        {
            var language = GetLanguage(userPromptService);
            return userPromptService.AskUserToConfirm(UserPromptTexts.FromBaseResource(baseResourceKey, language, null, null, null, null, args), allowCancel, promptType);
        }

        public static Task<bool?> AskUserToConfirmFromResources(this IUserPromptService userPromptService, string titleResourceKey, string messageResourceKey, bool allowCancel = false, UserPromptType promptType = UserPromptType.Confirmation, params object[] args)
        {
            var language = GetLanguage(userPromptService);
            return userPromptService.AskUserToConfirm(UserPromptTexts.FromResources(titleResourceKey, messageResourceKey, language, null, null, null, null, args), allowCancel, promptType);
        }

        /// <summary>
        /// A language is found only when the service also implements ILanguageProvider; any other
        /// service, or a null one, gives a null language, which every method here passes on instead
        /// of rejecting.
        /// </summary>
        private static ILanguage GetLanguage(object provider) => (provider as ILanguageProvider)?.Language;
    }
}
