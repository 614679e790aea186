/*
 * Backs a generic message box. From the button set, an optional default result and the prompt
 * type, the constructor works out once which buttons are visible, which one is the default and
 * which icon template to use. Each button command raises ButtonClicked with its MessageBoxResult.
 * All properties are fixed after construction.
 */
using System.Windows;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbGui.Controls.Dialogs.AbMessageBox.Interfaces;
using EasyFirewall.Model;
using EasyFirewall.Model.Enums;

namespace EasyFirewall.ViewModel.ViewModels;

public class GeneralMessageBoxViewModel : BaseViewModel, IAbMessageBoxResultCommand
{
    public UserPromptTexts Texts { get; }

    public event ButtonClicked? ButtonClicked;

    public GeneralMessageBoxViewModel(UserPromptTexts promptTexts, MessageBoxButton buttons, MessageBoxResult? defaultResult, UserPromptType promptType = UserPromptType.Neutral, string? customIconTemplateResKey = null)
    {
        Texts = promptTexts;
        Buttons = buttons;
        DefaultResult = defaultResult;

        // Neutral, or any type not listed here, leaves IconTemplate null.
        switch (promptType)
        {
            case UserPromptType.Info:
                IconTemplate = Application.Current.TryFindResource("DialogInfoGlyph") as DataTemplate;
                break;

            case UserPromptType.Warning:
            case UserPromptType.Error:
                IconTemplate = Application.Current.TryFindResource("DialogWarningGlyph") as DataTemplate;
                break;

            case UserPromptType.Custom:
                // Unlike TryFindResource, FindResource throws when the key is missing, so Custom
                // needs customIconTemplateResKey to name an existing resource.
                IconTemplate = Application.Current.FindResource(customIconTemplateResKey!) as DataTemplate;
                break;
        }

        OkVisibility = BoolToVisibility(buttons == MessageBoxButton.OK || buttons == MessageBoxButton.OKCancel);
        YesVisibility = BoolToVisibility(buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel);
        // No is visible exactly when Yes is, since every button set with Yes also has No.
        NoVisibility = YesVisibility;
        CancelVisibility = BoolToVisibility(buttons == MessageBoxButton.OKCancel || buttons == MessageBoxButton.YesNoCancel);

        // Without a default result, OK is the default when visible, otherwise Yes when visible,
        // and No and Cancel are never implicit defaults. For example, YesNoCancel with null makes
        // Yes the default, and OKCancel with Cancel makes only Cancel the default.
        IsOkDefault = defaultResult?.Equals(MessageBoxResult.OK) ?? OkVisibility == Visibility.Visible;
        IsYesDefault = defaultResult?.Equals(MessageBoxResult.Yes) ?? YesVisibility == Visibility.Visible;
        IsNoDefault = defaultResult?.Equals(MessageBoxResult.No) ?? false;
        IsCancelDefault = defaultResult?.Equals(MessageBoxResult.Cancel) ?? false;

        // The commands only report the chosen result; closing the dialog is left to whoever
        // handles ButtonClicked.
        OkCommand = new RelayCommand(o => ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.OK)));
        YesCommand = new RelayCommand(o => ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.Yes)));
        NoCommand = new RelayCommand(o => ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.No)));
        CancelCommand = new RelayCommand(o => ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.Cancel)));
    }

    public DataTemplate? IconTemplate { get; }

    public ICommand OkCommand { get; }

    public ICommand YesCommand { get; }

    public ICommand NoCommand { get; }

    public ICommand CancelCommand { get; }

    public MessageBoxButton Buttons { get; }

    public MessageBoxResult? DefaultResult { get; }

    public Visibility OkVisibility { get; }
    
    public Visibility YesVisibility { get; }
    
    public Visibility NoVisibility { get; }
    
    public Visibility CancelVisibility { get; }

    public bool IsOkDefault { get; }
    
    public bool IsYesDefault { get; }
    
    public bool IsNoDefault { get; }
    
    public bool IsCancelDefault { get; }

    private Visibility BoolToVisibility(bool value)
    {
        return value ? Visibility.Visible : Visibility.Collapsed;
    }
}
