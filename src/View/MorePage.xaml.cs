/*
 * Binds the page to its view model, records whether the given info marks a chat master, and on
 * each appearance hides the import control for non-chat-masters or non-Windows platforms.
 */
namespace JalsaLor.Maui.View;

// ReSharper disable once RedundantUsingDirective
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using ViewModel;


public partial class MorePage : ContentPage
{
    private readonly MoreViewModel _viewModel;
    public MorePage(MoreViewModel viewModel, Model.Info info)
    {
        InitializeComponent();
        BindingContext=viewModel;
        viewModel.IsCM = Helpers.Shared.IsChatMaster(info);
        _viewModel = viewModel;
    }

    protected override void OnAppearing()
    {
        // Only hides the control and never sets it visible again.
        if(!_viewModel.IsCM)
            ImportMemberInfo.IsVisible=false;
        if(!OperatingSystem.IsWindows())  
            ImportMemberInfo.IsVisible=false;
    }
}
