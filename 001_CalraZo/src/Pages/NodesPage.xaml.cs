/*
 * Binds the page to its injected NodesViewModel and asks it to load again every time the page
 * appears.
 */
using CalraZo.ViewModels;

namespace CalraZo.Pages;

public partial class NodesPage : ContentPage
{
    private readonly NodesViewModel _viewModel;

    public NodesPage(NodesViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.LoadAsync();
    }
}
