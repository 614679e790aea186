using System.Threading;
using System.Threading.Tasks;
using EasyFirewall.Model;

namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Watches the active IP connections.
    /// </summary>
    public interface IIpConnectionWatcher
    {
        /// <summary>
        /// The summary of the current connections.
        /// </summary>
        IpConnectionSummary ConnectionSummary { get; }

        /// <summary>
        /// Updates the summary periodically until the token is cancelled.
        /// </summary>
        Task StartMonitoring(CancellationToken cancellationToken);
    }
}
