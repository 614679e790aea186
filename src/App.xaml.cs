using System;
using System.IO;
using System.Windows;
using AbDefault;
using AbLanguage.Interface;
using AbLog;
using AbLog.Commons.Interfaces;
using AbNotification;
using Autofac;
using Easy.MessageHub;
using EasyFirewall.Interfaces;
using EasyFirewall.Messages;
using EasyFirewall.Model;
using EasyFirewall.Model.Enums;
using EasyFirewall.Services;
using EasyFirewall.Services.Factories;
using EasyFirewall.Services.RuleListAnalyzers;
using EasyFirewall.View.Extensions;
using EasyFirewall.View.Views;
using EasyFirewall.ViewModel.Commands;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall
{
    /// <summary>
    /// The application; the Main generated from App.xaml is the program's entry point, and
    /// OnStartup is the composition root.
    /// </summary>
    public partial class App : AbstractApplication
    {
        private IContainer _container;
        private MainView _mainView;

        /// <summary>
        /// Loads settings and texts, builds the container, creates the services that must run from
        /// the start and shows the main window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var settings = AppSettings.Load(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FirewallManager", "settings.json"));
            var language = new AbLanguage.Language();
            language.Load(Path.Combine(AppContext.BaseDirectory, "Languages", "en.json"));
            Language = language;

            _container = BuildContainer(settings, language);
            ViewModelLocatorExtension.InitResolver(type => _container.Resolve(type));

            // Created before the window, so the first rule-change message reaches them and the
            // analysis runs from the start.
            _container.Resolve<AppNotificationService>();
            _container.Resolve<DashboardViewModel>();
            _container.Resolve<AnalysisListViewModel>();

            _mainView = new MainView(_container.Resolve<IMessageHub>());
            MainWindow = _mainView;
            _mainView.Show();
        }

        /// <summary>
        /// Removes the tray icon and stops the Wi-Fi monitoring.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            _container.Resolve<AppNotificationService>().Close();
            _container.Resolve<IWifiManager>().StopMonitoring();
            base.OnExit(e);
        }

        private IContainer BuildContainer(AppSettings settings, ILanguage language)
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(settings);
            builder.RegisterInstance(Dispatcher);
            builder.RegisterInstance(language);
            builder.RegisterType<TraceLog>().As<IAbLog>().SingleInstance();
            builder.RegisterType<MessageHub>().As<IMessageHub>().SingleInstance();
            builder.RegisterType<NotificationManager>().SingleInstance();

            builder.RegisterType<AbMessageBoxService>().As<IUserPromptService>().SingleInstance();
            builder.RegisterType<FileSelectorService>().As<IFileSelector>().SingleInstance();
            builder.RegisterType<EasyFirewallRuleHelper>().As<IFirewallRuleHelper>().SingleInstance();
            builder.RegisterType<FirewallRuleProviderService>().As<IFirewallRuleProvider>().SingleInstance();
            builder.RegisterType<RuleAnalysisResultProvider>().As<IAnalysisResultProvider>().SingleInstance();
            builder.RegisterType<FirewallRuleWatcherService>().As<IFirewallRuleWatcher>().SingleInstance();
            builder.RegisterType<NetworkAdapterManagementService>().As<INetworkAdapterManager>().SingleInstance();
            builder.RegisterType<WifiManagementService>().As<IWifiManager>().SingleInstance();
            builder.RegisterType<IpConnectionWatcherService>().As<IIpConnectionWatcher>().SingleInstance();
            builder.RegisterType<NetConnectionWatcherService>().As<INetConnectionWatcher>().SingleInstance();
            builder.RegisterTypes(typeof(DuplicateAnalyzer), typeof(InvalidPathAnalyzer), typeof(ContradictoryActionAnalyzer))
                .As<IRuleListAnalyzer>().SingleInstance();

            builder.RegisterTypes(typeof(AppNotificationService),
                typeof(AcknowledgeAppRuleGroupCommand), typeof(DeclineAppRuleGroupCommand), typeof(NavigateToAppRulesCommand),
                typeof(FirewallAppRuleGroupFactory), typeof(NotificationViewModelFactory),
                typeof(MainViewModel), typeof(DashboardViewModel), typeof(AnalysisListViewModel), typeof(SettingsViewModel), typeof(RuleListViewModel))
                .SingleInstance();
            // A new instance for each use: the entries and summaries come from Func factories,
            // the dialogs are opened afresh each time.
            builder.RegisterTypes(typeof(AnalysisResultEntryViewModel), typeof(AnalysisResultSummaryViewModel),
                typeof(CountdownDialogViewModel), typeof(RuleCreationWizardViewModel), typeof(DeveloperViewModel));
            return builder.Build();
        }

        private void OnShowApplication(object sender, RoutedEventArgs e)
        {
            _container.Resolve<IMessageHub>().Publish(new ShowApplication(ShowApplicationFlags.Activate));
        }

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            _mainView.IsExiting = true;
            Shutdown();
        }
    }
}
