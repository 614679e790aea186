/*
 * Changes one setting through SettingsViewModel over settings kept in a fresh temp folder, then
 * checks both the file, by loading it again, and the setting name sent on the message hub.
 */
using System.IO;
using AbLog;
using Easy.MessageHub;
using EasyFirewall.Messages;
using EasyFirewall.Model;
using EasyFirewall.ViewModel.ViewModels;
using Xunit;

namespace FirewallManager.Tests
{
    /// <summary>
    /// The settings job: a change made through SettingsViewModel is saved and published.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void ChangedSettingIsSavedAndPublishedWithItsName()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "settings.json");
            var hub = new MessageHub();
            string published = null;
            hub.Subscribe<AppSettingsChanged>(m => published = m.SettingName);
            var viewModel = new SettingsViewModel(new AppSettings(path), new TraceLog(), hub);

            viewModel.NotifyOnNewRules = false;

            // Loading anew from the path, rather than reusing the instance, shows the change
            // reached the file at once.
            var reloaded = AppSettings.Load(path);
            Assert.False(reloaded.NotifyOnNewRules);
            // An untouched setting must keep its value after the change is written.
            Assert.True(reloaded.CloseToTray);
            Assert.Equal(nameof(SettingsViewModel.NotifyOnNewRules), published);
            Directory.Delete(Path.GetDirectoryName(path), true);
        }
    }
}
