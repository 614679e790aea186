/*
 * Pairs a grouping description with a caption translated from a resource key, re-translating the
 * caption and raising PropertyChanged whenever the language changes so bound views refresh.
 */
using AbLanguage.Interface;
using System;
using System.ComponentModel;
using System.Windows.Data;
using WindowsFirewallHelper;
using WindowsFirewallHelper.FirewallRules;

namespace EasyFirewall.ViewModel.ViewModels
{
    public class RuleGroupViewModel : INotifyPropertyChanged
    {
        private readonly ILanguage _language;
        private readonly string _captionResKey;
        public string Caption { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public PropertyGroupDescription Group { get; }

        public RuleGroupViewModel(string captionResKey, PropertyGroupDescription group, ILanguage language)
        {
            _language = language;
            _captionResKey = captionResKey;
            Group = group;
            ResetCaption();
            // The handler keeps the language object holding a reference to this view model, and
            // re-translates on every language switch.
            _language.LanguageChanged += _ => ResetCaption();
        }

        public override string ToString()
        {
            // Returns the key text after its last dot, e.g. "Groups.Direction" gives "Direction";
            // a key with no dot yields -1 + 1 = 0, so the whole key.
            return string.IsNullOrWhiteSpace(_captionResKey)
                ? base.ToString()
                : _captionResKey.Substring(_captionResKey.LastIndexOf('.') + 1);
        }

        private void ResetCaption()
        {
            Caption = _language.GetTranslation(_captionResKey);
            // During construction no handler is attached yet, so this only notifies on later
            // language changes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Caption)));

        }
    }
}
