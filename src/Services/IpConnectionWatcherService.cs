using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AbLog.Commons.Interfaces;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Model;

namespace EasyFirewall.Services
{
    /// <summary>
    /// Polls the TCP and UDP tables and keeps the connection count and the processes owning a
    /// connection up to date.
    /// </summary>
    public class IpConnectionWatcherService : IIpConnectionWatcher
    {
        private readonly AppSettings _appSettings;
        private readonly Dispatcher _dispatcher;
        private readonly IAbLog _log;
        /// <summary>
        /// The listed processes by process id; changed only on the UI dispatcher.
        /// </summary>
        private readonly Dictionary<int, ProcessInformation> _listedProcesses = new();
        private Task _monitoringTask;

        /// <summary>
        /// The summary of the current connections.
        /// </summary>
        public IpConnectionSummary ConnectionSummary { get; } = new();

        /// <summary>
        /// Creates the watcher; the dispatcher is the UI thread's, which owns the process list.
        /// </summary>
        public IpConnectionWatcherService(AppSettings appSettings, Dispatcher dispatcher, IAbLog log)
        {
            _appSettings = appSettings;
            _dispatcher = dispatcher;
            _log = log;
        }

        /// <summary>
        /// Updates the summary every IpConnUpdateInterval until the token is cancelled; while a
        /// monitoring loop runs, a further call returns that loop instead of starting another.
        /// </summary>
        public Task StartMonitoring(CancellationToken cancellationToken)
        {
            if (_monitoringTask == null || _monitoringTask.IsCompleted)
                _monitoringTask = Task.Run(() => MonitorAsync(cancellationToken), cancellationToken);
            return _monitoringTask;
        }

        private async Task MonitorAsync(CancellationToken cancellationToken)
        {
            _log?.Info($"Starting to monitor IP connections ({_appSettings.IpConnUpdateInterval.TotalMilliseconds}ms interval)...");
            while (!cancellationToken.IsCancellationRequested)
            {
                UpdateSummary();
                await Task.Delay(_appSettings.IpConnUpdateInterval, cancellationToken);
            }
        }

        private void UpdateSummary()
        {
            var connections = NetStatHelper.GetCurrentTcpConnections().Cast<IpConnection>()
                .Concat(NetStatHelper.GetCurrentUdpConnections())
                .ToList();
            ConnectionSummary.TotalConnections = connections.Count;

            var owners = connections.Select(c => c.PID).ToHashSet();
            var gone = _listedProcesses.Keys.Where(pid => !owners.Contains(pid)).ToList();
            // Processes that exited since the table was read give null and are tried again next time.
            var added = owners.Where(pid => !_listedProcesses.ContainsKey(pid))
                .Select(pid => (Pid: pid, Process: ReadProcess(pid)))
                .Where(p => p.Process != null)
                .ToList();

            // ProcessInformation builds its icon, so it is created on the UI thread that shows it.
            _dispatcher.Invoke(() =>
            {
                foreach (var pid in gone)
                {
                    ConnectionSummary.LatestProcessInformation.Remove(_listedProcesses[pid]);
                    _listedProcesses[pid].Dispose();
                    _listedProcesses.Remove(pid);
                }
                foreach (var (pid, process) in added)
                {
                    var information = new ProcessInformation(process.Value.Path, process.Value.Name);
                    _listedProcesses[pid] = information;
                    ConnectionSummary.LatestProcessInformation.Add(information);
                }
            });
        }

        /// <summary>
        /// The executable path and name of a process; the path is null when the process denies
        /// access to its modules (System, Idle), and the answer is null when the process has exited.
        /// </summary>
        private (string Path, string Name)? ReadProcess(int pid)
        {
            try
            {
                using var process = Process.GetProcessById(pid);
                var name = process.ProcessName;
                try
                {
                    return (process.MainModule.FileName, name);
                }
                catch (Win32Exception)
                {
                    return (null, name);
                }
            }
            catch (Exception e) when (e is ArgumentException or InvalidOperationException)
            {
                return null;
            }
        }
    }
}
