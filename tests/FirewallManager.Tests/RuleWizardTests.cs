using System.Linq;
using AbLog;
using EasyFirewall.ViewModel.ViewModels;
using WindowsFirewallHelper;
using WindowsFirewallHelper.InternalHelpers;
using Xunit;

namespace FirewallManager.Tests
{
    /// <summary>
    /// The rule wizard's last step: the rule it built is added to the firewall as it was made.
    /// </summary>
    [Collection("Firewall")]
    public class RuleWizardTests
    {
        [Theory]
        [InlineData("80,443-445", FirewallDirection.Inbound, FirewallPortType.Specific)]
        public void NewRuleLandsInTheFirewallAsTheWizardMadeIt(string ports, FirewallDirection direction, FirewallPortType portType)
        {
            // Built as the wizard builds it: its defaults, then the user's choices; ports go to
            // the local side for inbound rules.
            var rule = new FirewallRuleViewModel(new TraceLog())
            {
                Direction = direction,
                Action = FirewallAction.Block,
                Protocol = FirewallProtocol.TCP,
                Profiles = (FirewallProfiles)int.MaxValue,
                Name = "Wizard rule " + direction,
                ApplicationName = @"C:\Apps\tool.exe"
            };
            // A new rule has no ports, and so no port texts.
            Assert.Null(rule.LocalPortsAsStrings);
            Assert.Null(rule.RemotePortsAsStrings);
            bool specifiesPorts = ports.Length > 0;
            if (specifiesPorts)
            {
                rule.LocalPorts = PortHelper.StringToPorts(ports);
            }

            rule.AddAsNew(specifiesPorts);

            var firewall = WindowsFirewallHelper.FirewallManager.Instance;
            var added = firewall.Rules.Single(r => r.Name == rule.Name);
            firewall.Rules.Remove(added);
            Assert.Equal(@"C:\Apps\tool.exe", added.ApplicationName);
            Assert.Equal(FirewallAction.Block, added.Action);
            Assert.Equal(direction, added.Direction);
            Assert.Equal(FirewallProtocol.TCP, added.Protocol);
            Assert.Equal(ports, PortHelper.PortsToString(added.LocalPorts));
            Assert.Equal(portType, added.LocalPortType);
        }
    }
}
