using AbCommons.Commands;
using AbDefault;
using AbLog.Commons.Interfaces;
using AbLanguage.Interface;
using AbLanguage.Model;
using Easy.MessageHub;
using EasyFirewall.Helpers;
using EasyFirewall.Messages;
using EasyFirewall.Model.Enums;
using EasyFirewall.ViewModel.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace EasyFirewall.ViewModel.ViewModels
{
    public class AnalysisResultSummaryViewModel : BaseViewModel
    {
        private readonly ILanguage _language;
		private readonly string _titleResKey;

        /// <summary>
        /// Gets the title with the actual problem-count inline.
        /// </summary>
        public string Title => string.Format(_language.GetTranslation(_titleResKey), ProblemCount);

        /// <summary>
        /// Gets the problem type that this summary represents.
        /// </summary>
		public AnalysisProblemType ProblemType { get; }

        /// <summary>
        /// Gets the number of results for this problem type.
        /// </summary>
		public int ProblemCount { get; }

        /// <summary>
        /// Gets some unique number of this summary that can be used to identify this exact group
        /// from now on.
        /// </summary>
		public int ResultHash { get; }

        /// <summary>
        /// Gets the command to acnowledge the problem.
        /// </summary>
		public ICommand AcknowledgeCommand { get; }

        /// <summary>
        /// Gets the command to show more details about the problem.
        /// </summary>
		public ICommand ShowDetailsCommand { get; }

        public AnalysisResultSummaryViewModel(IAbLog log, IMessageHub messageHub, ILanguage language,
            IEnumerable<AnalysisResultEntryViewModel> analysisResultEntries)
            : base(log, messageHub)
        {
            // Requires at least one entry: First throws on an empty sequence. The problem type is
            // taken from the first entry, so all entries are expected to share one analyzer type.
            this.ProblemType = analysisResultEntries.First().Analyzer.ProblemType;
            this.ProblemCount = analysisResultEntries.Count();
            // Depends on the order of the rule ids, so the same rules in another order can give a
            // different hash.
            this.ResultHash = analysisResultEntries.Select(e => e.Rule.UniqueId).GetSequenceHashCode();

            // The resource key follows the enum name, so renaming a problem type also needs a new
            // translation key.
            this._titleResKey = $"EasyFirewall.Dashboard.Analysis.{ProblemType}.Title";

            this._language = language;
            this.AcknowledgeCommand = new RelayCommand(Acknowledge);
            this.ShowDetailsCommand = new RelayCommand(ShowDetails);
            // Subscribes to a static event and never unsubscribes, so the static language object
            // keeps this view model reachable.
            AbstractApplication.Language.LanguageChanged += OnLanguageChanged;
        }

		private void OnLanguageChanged(LanguageMeta newLanguage)
		{
            InvokePropertyChanged(nameof(Title));
        }

		private void Acknowledge(object obj)
        {
            _messageHub.Publish(new AnalysisResultsAcknowledged(ProblemType));
        }

        private void ShowDetails(object obj)
        {
            // Casts the problem type straight to the filter enum, so both enums must keep matching
            // numeric values.
            _messageHub.Publish(new ShowRuleAnalysis(null, (AnalysisResultFilter)ProblemType));
            _messageHub.Publish(new ShowViewMessage(EasyFirewallView.AnalysisListView));
        }
    }
}
