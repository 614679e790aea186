/*
 * Holds the persisted application settings: per-adapter flags, a map from stored firewall rule IDs
 * to their captured state, acknowledged counts per analysis problem type, timing intervals and
 * tray and notification switches. FirewallRuleState records a rule's hash, its action, when it was
 * captured and whether it still counts as recent.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using AbCommons.Models;
using EasyFirewall.Interfaces;
using EasyFirewall.ViewModel;
using WindowsFirewallHelper;

namespace EasyFirewall.Model
{
    public class AppSettings : BaseSettings
    {
        public IDictionary<string, bool> NetworkAdapterDeviceStates { get; set; } = new Dictionary<string, bool>();
        public IDictionary<string, FirewallRuleState> StoredFirewallRuleIDs { get; set; } = new Dictionary<string, FirewallRuleState>();

        public IDictionary<Enums.AnalysisProblemType, int> LastAcknowledgedAnalysisResults { get; set; } = new Dictionary<Enums.AnalysisProblemType, int>();
        public int IgnoreNewRulesAfterXdays { get; set; } = 7;
        /// <summary>
        /// 20,000 ms is 20 seconds between rule checks, while the connection update below runs
        /// every 500 ms.
        /// </summary>
        public TimeSpan RuleCheckInterval { get; set; } = TimeSpan.FromMilliseconds(20_000);
        public TimeSpan IpConnUpdateInterval { get; set; } = TimeSpan.FromMilliseconds(500);
        public TimeSpan PanicModeCountdownDuration { get; set; } = TimeSpan.FromSeconds(15);
        public bool CloseToTray { get; set; } = true;
        public bool NotifyOnCloseToTray { get; set; } = true;
        public bool NotifyOnNewRules { get; set; } = true;

        public AppSettings(string path)
            : base(path)
        {
        }
        public AppSettings()
        {}

        public DateTime? LastFirewallRuleCheck { get; set; }

        /// <summary>
        /// Uses new to hide the base Load, so callers on AppSettings get the typed result of the
        /// generic loader.
        /// </summary>
        public new static AppSettings Load(string filePath)
        {
            return BaseSettings.Load<AppSettings>(filePath);
        }

        public FirewallAction? LastDefaultOutboundAction { get; set; }
        public FirewallAction? LastDefaultInboundAction { get; set; }
    }

    public class FirewallRuleState
    {
        /// <summary>
        /// Chains to the full constructor with hash 0, Block, IsRecent true and DateCaptured set to
        /// the current local time.
        /// </summary>
        public FirewallRuleState()
            : this(0, FirewallAction.Block)
        {
        }
        public FirewallRuleState(int hashCode, FirewallAction firewallAction, bool isRecent = true, DateTime? dateCaptured = default(DateTime?))
        {
            IsRecent = isRecent;
            HashCode = hashCode;
            // A null capture date falls back to the moment of construction.
            DateCaptured = dateCaptured ?? DateTime.Now;
            FirewallAction = firewallAction;
        }

        public DateTime DateCaptured { get; set; }

        public bool IsRecent { get; set; }

        public int HashCode { get; set; }

        public FirewallAction FirewallAction { get; set; }

        /// <summary>
        /// When JSON is read, a property named "IsNew" is mapped onto IsRecent. It has only a
        /// setter, and a null value leaves IsRecent unchanged.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("IsNew")]
        private bool? IsNew
        {
            set
            {
                if (value.HasValue) IsRecent = value.Value;
            }
        }
    }
}
