/*
 * Backs a dialog that counts down from the configured panic-mode duration and closes itself with
 * OK at zero unless a button ends it first. A one-second timer decrements Countdown. OK, Cancel
 * and expiry all end in ExitDialog, which stops the timer and raises ButtonClicked with the chosen
 * result.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AbCommons.Commands;
using AbGui.Controls.Dialogs.AbMessageBox.Interfaces;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EasyFirewall.Model;
using EasyFirewall.ViewModel.ViewModels.Base;

namespace EasyFirewall.ViewModel.ViewModels;

public class CountdownDialogViewModel : BaseViewModel, IAbMessageBoxResultCommand
{
    private readonly Dispatcher _dispatcher;
    private readonly Timer _timer;

    private TimeSpan _countdown;

    public event ButtonClicked? ButtonClicked;

    public CountdownDialogViewModel(AppSettings appSettings, Dispatcher dispatcher, IAbLog logger, IMessageHub messageHub) : base(logger, messageHub)
    {
        _dispatcher = dispatcher;
        // System.Timers.Timer raises Elapsed on a thread-pool thread, so the expiry path below
        // goes through the dispatcher.
        _timer = new Timer(1000);
        _timer.Elapsed += TimerElapsed;

        OkCommand = new RelayCommand(o => ExitDialog(MessageBoxResult.OK));
        CancelCommand = new RelayCommand(o => ExitDialog(MessageBoxResult.Cancel));

        Countdown = appSettings.PanicModeCountdownDuration;
        // Counting starts at construction, not when the dialog is shown.
        _timer.Start();
    }

    public TimeSpan Countdown
    {
        get => _countdown;
        private set => SetProperty(ref _countdown, value);
    }

    public ICommand OkCommand { get; }

    public ICommand CancelCommand { get; }

    private void TimerElapsed(object? sender, ElapsedEventArgs e)
    {
        Countdown = Countdown.Subtract(TimeSpan.FromSeconds(1));
        _log?.Debug($"Countdown: {Countdown}");

        // Example: a 10-second duration reaches zero on the tenth tick, about ten seconds after
        // construction.
        if (Countdown.TotalSeconds <= 0)
        {
            // Expiry is handled the same as pressing OK, and Invoke runs it on the dispatcher's
            // thread so ButtonClicked handlers can touch the UI.
            _dispatcher.Invoke(() => OkCommand.Execute(null));
        }
    }

    private void ExitDialog(MessageBoxResult messageBoxResult)
    {
        _timer.Stop();
        ButtonClicked?.Invoke(this, new MessageBoxResultArgs(messageBoxResult));
    }
}
