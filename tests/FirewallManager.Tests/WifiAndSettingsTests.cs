using System;
using System.IO;
using System.Threading.Tasks;
using AbLog;
using Easy.MessageHub;
using EasyFirewall.Messages;
using EasyFirewall.Model;
using EasyFirewall.Services;
using Xunit;

namespace FirewallManager.Tests
{
    /// <summary>
    /// The Wi-Fi toggle through WifiManagementService, and AppSettings loaded from an older file.
    /// </summary>
    public sealed class WifiAndSettingsTests
    {
        /// <summary>
        /// A switched radio is read back by the monitor, which publishes WifiStatusChanged.
        /// </summary>
        [Fact]
        public async Task WifiToggle_IsReadBackAndPublished()
        {
            var hub = new MessageHub();
            var service = new WifiManagementService(hub, new TraceLog());
            var wanted = !service.IsWifiEnabled;
            var published = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            hub.Subscribe<WifiStatusChanged>(m => published.TrySetResult(m.IsWifiEnabled));
            service.StartMonitoring();
            try
            {
                Assert.True(await service.SetWifiEnabled(wanted));

                Assert.Equal(wanted, await published.Task.WaitAsync(TimeSpan.FromSeconds(15)));
                Assert.Equal(wanted, service.IsWifiEnabled);
            }
            finally
            {
                service.StopMonitoring();
                await service.SetWifiEnabled(!wanted);
            }
        }

        /// <summary>
        /// A stored rule state with the older "IsNew" entry takes it as IsRecent.
        /// </summary>
        [Fact]
        public void AppSettings_OlderIsNewEntry_SetsIsRecent()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(path, "{\"StoredFirewallRuleIDs\":{\"rule-1\":{\"IsRecent\":true,\"IsNew\":false}}}");

            var loaded = AppSettings.Load(path);
            File.Delete(path);

            Assert.False(loaded.StoredFirewallRuleIDs["rule-1"].IsRecent);
        }
    }
}
