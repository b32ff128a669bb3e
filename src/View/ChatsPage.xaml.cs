/*
 * Binds the page to a chats view model, sets its chat-master flag once from the supplied info, and
 * reloads the chats each time the page appears.
 */
using JalsaLor.Maui.ViewModel;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Helpers;

namespace JalsaLor.Maui.View;

public partial class ChatsPage : ContentPage
{
    private Info _info;
    private ChatsViewModel _viewModel;

    public ChatsPage(ChatsViewModel viewModel, Info info)
    {
        InitializeComponent();

        BindingContext = viewModel;
        _info = info;
        _viewModel = viewModel;
        viewModel.IsCM = Shared.IsChatMaster(info);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, not only the first, so returning to this page fetches the
        // chats again.
        await _viewModel.GetChatsAsync();
    }
}
