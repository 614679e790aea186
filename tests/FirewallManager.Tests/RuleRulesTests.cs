using System;
using System.IO;
using AbLanguage;
using AbLog;
using EasyFirewall.Helpers;
using EasyFirewall.Model.Enums;
using EasyFirewall.Services;
using EasyFirewall.ViewModel.ViewModels;
using WindowsFirewallHelper;
using WindowsFirewallHelper.Addresses;
using Xunit;

namespace FirewallManager.Tests
{
    /// <summary>
    /// The rules the analysis and the rule editing rest on: rule equality and property hashes,
    /// supported conditions, local port types and the translation of [Flags] values.
    /// </summary>
    public sealed class RuleRulesTests
    {
        private readonly TraceLog _log = new TraceLog();

        private FirewallRuleViewModel ViewModelOf(FirewallAction action, params ushort[] remotePorts)
        {
            var rule = WindowsFirewallHelper.FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Public, "RR rule", action, @"C:\app.exe", FirewallProtocol.TCP);
            rule.RemotePorts = remotePorts;
            return new FirewallRuleViewModel(rule, _log);
        }

        /// <summary>
        /// Rules read separately with equal values are equal and hash alike, whatever their IDs;
        /// another remote port, or local and remote ports swapped, makes them differ.
        /// </summary>
        [Fact]
        public void ViewModelsOfEqualRulesAreEqual_AndADifferentRemotePortIsNot()
        {
            Assert.True(ViewModelOf(FirewallAction.Allow, 443).Equals(ViewModelOf(FirewallAction.Allow, 443)));
            Assert.False(ViewModelOf(FirewallAction.Allow, 443).Equals(ViewModelOf(FirewallAction.Allow, 80)));

            var swapped = ViewModelOf(FirewallAction.Allow, 80);
            swapped.LocalPorts = new ushort[] { 443 };
            var rule = ViewModelOf(FirewallAction.Allow, 443);
            rule.LocalPorts = new ushort[] { 80 };
            Assert.False(rule.Equals(swapped));

            var first = new FirewallRuleViewModel("RR", FirewallProfiles.Private, "id-1", _log) { Name = "RR" };
            var second = new FirewallRuleViewModel("RR", FirewallProfiles.Private, "id-2", _log) { Name = "RR" };
            Assert.True(first.Equals(second));
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
        }

        /// <summary>
        /// The property hash covers exactly the chosen properties.
        /// </summary>
        [Fact]
        public void PropertyHash_CoversOnlyTheChosenProperties()
        {
            const FirewallRuleProperty withoutAction = FirewallRuleProperty.ApplicationName | FirewallRuleProperty.Protocol | FirewallRuleProperty.RemotePorts;
            var allow = ViewModelOf(FirewallAction.Allow, 443);
            var block = ViewModelOf(FirewallAction.Block, 443);

            Assert.Equal(allow.GetPropertyHashCode(withoutAction), block.GetPropertyHashCode(withoutAction));
            Assert.NotEqual(allow.GetPropertyHashCode(withoutAction | FirewallRuleProperty.Action), block.GetPropertyHashCode(withoutAction | FirewallRuleProperty.Action));
        }

        /// <summary>
        /// Only enabled rules of specific scope, without service or addresses, with ports on one side
        /// and protocol TCP, UDP or Any (null counting as Any) use only supported conditions.
        /// </summary>
        [Fact]
        public void UsesOnlySupportedConditions_RejectsEachUnsupportedCondition()
        {
            var helper = new EasyFirewallRuleHelper(_log);
            bool Supported(Action<FirewallRuleViewModel> change)
            {
                var rule = new FirewallRuleViewModel("RR", FirewallProfiles.Private, "id", _log)
                {
                    IsEnabled = true,
                    Scope = FirewallScope.Specific,
                    Protocol = FirewallProtocol.UDP,
                    LocalAddresses = Array.Empty<IAddress>(),
                    RemoteAddresses = Array.Empty<IAddress>(),
                    LocalPorts = new ushort[] { 53 },
                    RemotePorts = Array.Empty<ushort>(),
                };
                change(rule);
                return helper.UsesOnlySupportedConditions(rule);
            }

            Assert.True(Supported(r => { }));
            Assert.True(Supported(r => r.Protocol = null));
            Assert.False(Supported(r => r.IsEnabled = false));
            Assert.False(Supported(r => r.Scope = FirewallScope.LocalSubnet));
            Assert.False(Supported(r => r.ServiceName = "Dnscache"));
            Assert.False(Supported(r => r.RemoteAddresses = new IAddress[] { SingleIP.Any }));
            Assert.False(Supported(r => r.RemotePorts = new ushort[] { 53 }));
            Assert.False(Supported(r => r.Protocol = FirewallProtocol.ICMPv4));
        }

        /// <summary>
        /// Port numbers make the type Normal, else the first entry with a known keyword (any case)
        /// picks it; no strings or no keyword leave it Undefined.
        /// </summary>
        [Fact]
        public void LocalPortType_FollowsNumbersOrTheFirstKeyword()
        {
            Assert.Equal(FirewallPortType.Undefined, FirewallRuleHelper.GetLocalPortTypeFromPorts(Array.Empty<ushort>(), null));
            Assert.Equal(FirewallPortType.Normal, FirewallRuleHelper.GetLocalPortTypeFromPorts(new ushort[] { 135 }, new[] { "135" }));
            Assert.Equal(FirewallPortType.RPCEPMap, FirewallRuleHelper.GetLocalPortTypeFromPorts(Array.Empty<ushort>(), new[] { "Any", "rpc-epmap,135", "RPC," }));
            Assert.Equal(FirewallPortType.Undefined, FirewallRuleHelper.GetLocalPortTypeFromPorts(Array.Empty<ushort>(), new[] { "Any" }));
        }

        /// <summary>
        /// A [Flags] value without a key of its own joins the texts of its flags (type-qualified or
        /// bare keys); a value without any text gives its name.
        /// </summary>
        [Fact]
        public void EnumTranslation_OfAFlagsValue_JoinsTheTextsOfItsFlags()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "{\"EasyFirewall.Enum.FirewallProfiles.Domain\":\"Work\",\"EasyFirewall.Enum.Public\":\"Cafe\"}");
            var language = new Language();
            language.Load(file);
            File.Delete(file);

            Assert.Equal("Work | Cafe", language.GetEnumTranslation(FirewallProfiles.Domain | FirewallProfiles.Public, separator: " | "));
            Assert.Equal("Private", language.GetEnumTranslation(FirewallProfiles.Private));
        }
    }
}
