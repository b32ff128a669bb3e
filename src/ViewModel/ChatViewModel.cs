using CommunityToolkit.Mvvm.ComponentModel;
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Services;
using JalsaLor.Models;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// One chat: the group's messages are read, sent and shown by ChatPage
/// </summary>
[QueryProperty(nameof(Chat), nameof(Chat))]
[QueryProperty(nameof(ChatList), Chat.ChatList)]
public partial class ChatViewModel : BaseViewModel
{
    /// <summary>
    /// The open chat
    /// </summary>
    [ObservableProperty]
    private Chat _chat;

    /// <summary>
    /// All the member's chats, as the chats page lists them: marks the others that receive a message
    /// </summary>
    [ObservableProperty]
    private List<Chat> _chatList = new();

    [ObservableProperty]
    private bool _isCM;

    private readonly JalsaLorService _jalsaLorService;
    private readonly Info _info;

    public ChatViewModel(JalsaLorService jalsaLorService, Info info)
    {
        _jalsaLorService = jalsaLorService;
        _info = info;
        // IsCM is set once here. The view model does not recompute it if the member's role changes
        // while it is alive.
        IsCM = Shared.IsChatMaster(info);
    }
}
