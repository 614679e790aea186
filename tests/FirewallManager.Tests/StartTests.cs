/*
 * Checks the shipped English texts file, read from beside the test output, in two uses: a user
 * prompt built from a base key with enum translations as its arguments, and filter view models
 * whose captions follow the language once it loads. Each test makes its own Language, so nothing
 * is shared between them.
 */
using System;
using System.IO;
using System.Linq;
using AbLanguage;
using EasyFirewall.Helpers;
using EasyFirewall.Model;
using EasyFirewall.Model.Enums;
using EasyFirewall.ViewModel.ViewModels;
using WindowsFirewallHelper;
using Xunit;

namespace FirewallManager.Tests
{
    /// <summary>
    /// The shipped English texts as the program loads and uses them.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The texts as the program ships them, copied beside the program's output.
        /// </summary>
        private static readonly string TextsPath = Path.Combine(AppContext.BaseDirectory, "Languages", "en.json");

        [Fact]
        public void PromptFromBaseKey_FormatsShippedTextsWithArguments()
        {
            var language = new Language();
            language.Load(TextsPath);

            // Built as FirewallRuleWatcherService asks about a changed default outbound action.
            var texts = UserPromptTexts.FromBaseResource(".DefaultOutboundActionChanged", language, null, null, null, null,
                language.GetEnumTranslation(FirewallAction.Allow, null, ", "),
                language.GetEnumTranslation(FirewallAction.Block, null, ", "),
                UserPromptTexts.GetFormattedTextFromResource(language, ".DefaultOutboundActionChanged.NotRecommended"));

            // The title comes from the base key alone, while the message shows the two translated
            // actions and the formatted note in the order they were passed.
            Assert.Equal("Default outbound action changed", texts.Title);
            Assert.Equal("The default action for outgoing connections was changed from \"Allow\" to \"Block\". "
                + "This is not recommended: outgoing connections that no rule covers are now blocked, which can stop programs from working."
                + "\n\nRestore the previous action?", texts.Message);
            Assert.Equal(new[] { "OK", "Yes", "No", "Cancel" }, new[] { texts.OkText, texts.YesText, texts.NoText, texts.CancelText });
        }

        [Fact]
        public void ReloadingTexts_RenewsEveryFilterCaption()
        {
            var language = new Language();
            var analysisFilters = Enum.GetValues<AnalysisResultFilter>()
                .Select(f => new AnalysisResultFilterViewModel(f, _ => true, language)).ToList();
            var ruleFilters = Enum.GetValues<RuleFilter>()
                .Select(f => new RuleFilterViewModel(f, _ => true, language)).ToList();
            // Before any texts load, captions stay null, so a caption seen after Load can only
            // come from that load.
            Assert.All(analysisFilters, f => Assert.Null(f.Caption));

            // The view models already exist here, so they must pick up the new texts without being
            // rebuilt.
            language.Load(TextsPath);

            // The expected order is that of Enum.GetValues, which sorts by value.
            Assert.Equal(new[] { "All", "Duplicates", "Missing applications", "Contradictory actions" },
                analysisFilters.Select(f => f.Caption));
            Assert.Equal(new[] { "All", "Allowed", "Blocked" }, ruleFilters.Select(f => f.Caption));
        }
    }
}
