/*
 * Code-behind for a members page. The constructor binds the view model, sets its chat-master flag
 * from the injected info, and removes the add toolbar item unless that item is enabled and the
 * flag holds. Three radio buttons pick adults, youth or both through two view-model flags, and
 * each change, like the page appearing, asks for a refresh by setting IsRefreshing. A right swipe
 * pops the page.
 */
using System.Text.Json;
using CommunityToolkit.Maui.Views;
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Models;

namespace JalsaLor.Maui.View;

public partial class MembersPage : ContentPage
{
    Model.Info _info;
    public MembersPage(
        MembersViewModel viewModel,
        Model.Info info)
    {
        InitializeComponent();
        BindingContext = viewModel;

        _info = info;
        _viewModel = viewModel;

        viewModel.IsEsCM = Shared.IsChatMaster(info);
        if (ToolBarAddItem.IsEnabled == false
            || !viewModel.IsEsCM)
        {
            // Removing the item from the collection, not hiding it, keeps it gone for this page
            // instance.
            ToolbarItems.Remove(ToolBarAddItem);
        }
    }

    protected override void OnAppearing()
    {
        RadioButtonsChanged();
    }


    #region Adults / Youth

    MembersViewModel _viewModel;

    void RadioButtonAdults_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Unchecking a button also raises this event, so only the newly checked button goes on.
        if (!((RadioButton)sender).IsChecked)
            return;
        _viewModel.SelectAdults = true;
        _viewModel.SelectYouth = false;
        RadioButtonsChanged();
    }

    void RadioButtonYouth_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // _viewModel is assigned after InitializeComponent, so it is still null if the event fires
        // while the XAML loads.
        if (_viewModel is null
            || ((RadioButton)sender).IsChecked == false)
        {
            return;
        }
        _viewModel.SelectAdults = false;
        _viewModel.SelectYouth = true;
        RadioButtonsChanged();
    }

    void RadioButtonBoth_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (_viewModel is null
            || ((RadioButton)sender).IsChecked == false)
        {
            return;
        }
        // Both flags true means adults and youth are both selected.
        _viewModel.SelectAdults = true;
        _viewModel.SelectYouth = true;
        RadioButtonsChanged();
    }

    void RadioButtonsChanged()
    {
        if (_viewModel is null)
            return;
        // A refresh already under way is left alone rather than started again.
        if (_viewModel.IsRefreshing)
            return;
        _viewModel.IsRefreshing = true;
    }
    #endregion

    async void OnSwiped(object sender, SwipedEventArgs e)
    {
        switch (e.Direction)
        {
            case SwipeDirection.Right:
                await Shell.Current.Navigation.PopAsync();
                break;
        }
    }
}
