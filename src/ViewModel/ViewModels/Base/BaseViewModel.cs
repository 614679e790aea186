using AbLog.Commons.Interfaces;
using Easy.MessageHub;

namespace EasyFirewall.ViewModel.ViewModels.Base
{
    /// <summary>
    /// Base of the view models that log and use the message hub.
    /// </summary>
    public abstract class BaseViewModel : AbCommons.ViewModels.BaseViewModel
    {
        /// <summary>
        /// The log.
        /// </summary>
        protected readonly IAbLog _log;

        /// <summary>
        /// The message hub.
        /// </summary>
        protected readonly IMessageHub _messageHub;

        /// <summary>
        /// Creates the view model.
        /// </summary>
        protected BaseViewModel(IAbLog log, IMessageHub messageHub)
        {
            _log = log;
            _messageHub = messageHub;
        }
    }
}
