/*
 * Builds a bindable view of all firewall rules captured for one application name. The constructor
 * resolves one executable path from the rules' names, turns that file's icon into a WPF image, and
 * then loads the rules through SetRules. SetRules fills the rule list and derives the combined
 * direction and newest capture time, raising change notifications so bound views refresh.
 */
using EasyFirewall.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WindowsFirewallHelper;

namespace EasyFirewall.ViewModel.ViewModels
{
    public class FirewallAppRuleGroupViewModel : INotifyPropertyChanged
    {
        private DateTime _lastDetected;
        private FirewallDirection _direction;

        public string ApplicationPath { get; }
        public string   ApplicationName { get; }
        public ImageSource ApplicationIcon { get; }

        public FirewallDirection Direction
        {
            get => _direction;
            private set => this.SetProperty(ref _direction, value, PropertyChanged);
        }
        
        public DateTime LastDetected
        {
            get => _lastDetected;
            private set => this.SetProperty(ref _lastDetected, value, PropertyChanged);
        }

        private readonly List<FirewallRuleViewModel> _rules = new List<FirewallRuleViewModel>();
        public IReadOnlyList<FirewallRuleViewModel> Rules => _rules;

        public ICommand AcknowledgeAppRuleGroupCommand { get; }
        public ICommand DeclineAppRuleGroupCommand { get; }
        public ICommand NavigateToAppRulesCommand { get; }
        

        public event PropertyChangedEventHandler PropertyChanged;

        public FirewallAppRuleGroupViewModel(IGrouping<string, FirewallRuleViewModel> ruleGroup,
            Commands.AcknowledgeAppRuleGroupCommand acknowledgeAppRuleGroupCommand,
            Commands.DeclineAppRuleGroupCommand     declineAppRuleGroupCommand, 
            Commands.NavigateToAppRulesCommand      navigateToAppRulesCommand)
        {
            ApplicationName = ruleGroup.Key;

            AcknowledgeAppRuleGroupCommand = acknowledgeAppRuleGroupCommand;
            DeclineAppRuleGroupCommand     = declineAppRuleGroupCommand;
            NavigateToAppRulesCommand      = navigateToAppRulesCommand;

            // The query is deferred, so each later call re-sorts the rules newest first and
            // re-expands every path; with a single distinct path, First therefore takes the newest
            // rule's path.
            var paths = ruleGroup
                .OrderByDescending(r => r.DateCaptured)
                .Select(r => Path.GetFullPath(Environment.ExpandEnvironmentVariables(r.ApplicationName)));

            // Distinct is case-sensitive but grouping uses lowercase, so "C:\A.exe", "c:\a.exe",
            // "C:\B.exe" gives three distinct paths, and the two-member "c:\a.exe" group wins in
            // its lowercased form. On a tie the stable sort keeps the group seen first, which
            // holds the newest rule.
            if (paths.Distinct().Count() > 1)
            {
                // Multiple paths for the same name: use the most common one.

                ApplicationPath = paths.GroupBy(p => p.ToLower()).OrderByDescending(g => g.Count()).Select(g => g.Key).First();
            }
            else
            {
                ApplicationPath = paths.First();
            }

            if (File.Exists(ApplicationPath))
            {
                using (var icon = Icon.ExtractAssociatedIcon(ApplicationPath))
                using (var bmp = icon.ToBitmap())
                {
                    var stream = new MemoryStream();
                    bmp.Save(stream, ImageFormat.Png);
                    // Rewinds the stream so BitmapFrame decodes the PNG from its start.
                    stream.Position = 0;

                    // ApplicationIcon stays null when the path does not exist.
                    ApplicationIcon = BitmapFrame.Create(stream);
                }
            }

            SetRules(ruleGroup);
        }

        private bool SetRules(IEnumerable<FirewallRuleViewModel> rules)
        {
            // Clearing first makes this a full replacement of the rule list.
            _rules.Clear();

            FirewallDirection dir      = default;
            // Empty input leaves LastDetected at MinValue and Direction at its default.
            DateTime          detected = DateTime.MinValue;

            foreach (FirewallRuleViewModel rule in rules)
            {
                // Bitwise OR merges the direction of each rule.
                dir |= rule.Direction;

                if (rule.DateCaptured > detected)
                    detected = rule.DateCaptured;

                _rules.Add(rule);
            }

            Direction    = dir;
            LastDetected = detected;

            // Rules exposes the same list instance, so changes to its contents would not notify
            // bindings without this.
            this.InvokePropertyChanged(PropertyChanged, nameof(Rules));

            return _rules.Count > 0;
        }
    }
}
