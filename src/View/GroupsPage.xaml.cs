/*
 * Code-behind for the groups page: the constructor binds the view model, sets its IsCM from
 * Shared.IsChatMaster(info) and drops the add toolbar item when it is disabled or IsCM is false.
 * Each appearance flags a refresh, and a right swipe pops the page.
 */
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.ViewModel;
using Microsoft.Maui;
using System.Diagnostics.CodeAnalysis;
using JalsaLor.Maui.Model;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using JalsaLor.Models;

namespace JalsaLor.Maui.View;

public partial class GroupsPage : ContentPage
{
    private Info _info;
    private GroupsViewModel _viewModel;

    public GroupsPage(GroupsViewModel viewModel, Model.Info info)
    {
        InitializeComponent();

        this.BindingContext = viewModel;
        _info = info;
        _viewModel = viewModel;

        viewModel.IsCM = Shared.IsChatMaster(info);

        // Removal is permanent for this page instance, so a later IsCM change won't bring the item
        // back.
        if (!ToolBarAddItem.IsEnabled || !viewModel.IsCM)
        {
            ToolbarItems.Remove(ToolBarAddItem);
        }
    }

    protected override void OnAppearing()
    {
        if (_viewModel == null) return;

        // An already-set IsRefreshing is left untouched.
        if (_viewModel.IsRefreshing == false)
        {
            _viewModel.IsRefreshing = true;
        }
    }

    async void OnSwiped(System.Object sender, Microsoft.Maui.Controls.SwipedEventArgs e)
    {
        // Other swipe directions are ignored; the pop is animated.
        if (e.Direction == Microsoft.Maui.SwipeDirection.Right)
            await Shell.Current.Navigation.PopAsync(true);
    }
}
