using CalraZo.ViewModels;

namespace CalraZo.Pages;

/// <summary>
/// The Settings tab: the signed-in email, the protocol choice and sign out.
/// </summary>
public partial class SettingsPage : ContentPage
{
    private readonly SettingsViewModel _viewModel;

    public SettingsPage(SettingsViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    /// <summary>
    /// Refreshes on every appearance, so a connection made on the Nodes tab locks the choice here.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.RefreshAsync();
    }

    /// <summary>
    /// Clears the stored account, then the window shows the login shell, as App does when no
    /// account is stored.
    /// </summary>
    private void OnSignOutClicked(object? sender, EventArgs e)
    {
        _viewModel.SignOut();
        Application.Current!.Windows[0].Page = new AppShell();
    }
}
