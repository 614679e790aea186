using System.Collections.Generic;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Watches the connected networks.
    /// </summary>
    public interface INetConnectionWatcher
    {
        /// <summary>
        /// The connected networks.
        /// </summary>
        IEnumerable<ConnectedNetworkViewModel> ConnectedNetworks { get; }
    }
}
