using System;
using System.IO;
using System.Threading.Tasks;
using AbLog;
using Easy.MessageHub;
using EasyFirewall.Messages;
using EasyFirewall.Model;
using EasyFirewall.Model.Enums;
using EasyFirewall.Services;
using WindowsFirewallHelper;
using Xunit;

namespace FirewallManager.Tests
{
    /// <summary>
    /// The Wi-Fi toggle through WifiManagementService, and AppSettings saved to and loaded from a file.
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
        /// Saved settings, the stored rule states among them, load back with their values.
        /// </summary>
        [Fact]
        public void AppSettings_SavedAndLoadedBack_KeepTheirValues()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var settings = new AppSettings(path)
            {
                RuleCheckInterval = TimeSpan.FromSeconds(42),
                LastDefaultInboundAction = FirewallAction.Block,
            };
            settings.StoredFirewallRuleIDs["rule-1"] = new FirewallRuleState(1234, FirewallAction.Allow, false);
            settings.LastAcknowledgedAnalysisResults[AnalysisProblemType.DuplicateRules] = 5;
            settings.Save();

            var loaded = AppSettings.Load(path);
            File.Delete(path);

            Assert.Equal(TimeSpan.FromSeconds(42), loaded.RuleCheckInterval);
            Assert.Equal(FirewallAction.Block, loaded.LastDefaultInboundAction);
            Assert.Null(loaded.LastDefaultOutboundAction);
            Assert.Equal(5, loaded.LastAcknowledgedAnalysisResults[AnalysisProblemType.DuplicateRules]);
            var state = loaded.StoredFirewallRuleIDs["rule-1"];
            Assert.Equal((1234, FirewallAction.Allow, false), (state.HashCode, state.FirewallAction, state.IsRecent));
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
