using System.Threading.Tasks;
using EasyFirewall.Model;
using EasyFirewall.Model.Enums;

namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Shows prompts and alerts to the user.
    /// </summary>
    public interface IUserPromptService
    {
        /// <summary>
        /// Asks the user to confirm; true for yes, false for no, null for cancel.
        /// </summary>
        Task<bool?> AskUserToConfirm(UserPromptTexts promptTexts, bool allowCancel = false, UserPromptType promptType = UserPromptType.Confirmation);

        /// <summary>
        /// Shows an alert and completes when the user has closed it.
        /// </summary>
        Task ShowAlert(UserPromptTexts promptTexts, UserPromptType promptType = UserPromptType.Neutral);
    }
}
