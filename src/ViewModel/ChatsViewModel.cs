using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Models;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// The member's chats: one per group subscribed to, with the newest message on file
/// </summary>
public partial class ChatsViewModel : BaseViewModel
{
    public ObservableCollection<Chat> Chats { get; } = new();

    [ObservableProperty]
    private bool _isCM;

    private readonly JalsaLorService _jalsaLorService;
    private readonly Info _info;

    // the group of the chat opened last: a swipe on its page comes back here to open its neighbour
    private int _openedGroId;

    public ChatsViewModel(JalsaLorService jalsaLorService, Info info)
    {
        Title = AppResources.Chats;
        _jalsaLorService = jalsaLorService;
        _info = info;
    }

    [RelayCommand]
    public async Task GetChatsAsync()
    {
        // A refresh started while another runs returns at once, and it also skips the swipe check
        // at the end.
        if (IsBusy)
        {
            return;
        }
        try
        {
            IsBusy = true;
            await _info.RefreshGroups();
            // The list is cleared only after RefreshGroups succeeds. If a later GetChat throws,
            // the list keeps the chats added before it.
            Chats.Clear();
            foreach (KeyValuePair<int, string> group in _info.MyMemberData.MySubscribeGroups.OrderBy(g => g.Value))
            {
                Chats.Add(await GetChat(group.Key, group.Value));
            }
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message);
            await Shell.Current.DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
        }
        // This runs after finally, so IsBusy is already false when a swiped chat is opened.
        // Exceptions here are not caught by this method.
        await OpenSwipedChat();
    }

    /// <summary>
    /// ChatPage sets the swipe direction and goes back here: open the next chat (swiped left) or the one before (right)
    /// </summary>
    private async Task OpenSwipedChat()
    {
        short direction = _info.MyMemberData.SwipeDirection;
        if (direction == 0)
        {
            return;
        }
        // The direction is reset before the lookup, so a swipe is acted on only once, even when no
        // neighbour is opened.
        _info.MyMemberData.SwipeDirection = 0;
        int index = Chats.ToList().FindIndex(c => c.ChaGroId == _openedGroId);
        if (index < 0 || Chats.Count < 2)
        {
            return;
        }
        // Adding Count keeps the left side of % non-negative. With 4 chats at index 0, direction 1
        // gives (0-1+4)%4 = 3, the last chat. Direction -1 gives 1.
        await GoToDetails(Chats[(index - direction + Chats.Count) % Chats.Count]);
    }

    private async Task<Chat> GetChat(int groId, string groName)
    {
        var chat = new Chat { ChaGroId = groId, ChaName = groName };
        string groupFolder = GetGroupFolder(groId.ToString());
        if (!Directory.Exists(groupFolder))
        {
            return chat;
        }
        // news: a message arrived after the newest one that the chat page read (its control file)
        string controlFilepath = Path.Combine(groupFolder, "ControlFile.txt");
        DateTime upToDate = DateTime.MinValue;
        if (File.Exists(controlFilepath))
        {
            // The control file must hold an UpToDateThru key in round-trip ("O") format. Otherwise
            // this throws, and GetChatsAsync shows an alert for the whole refresh.
            upToDate = DateTime.ParseExact(JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(controlFilepath))["UpToDateThru"], "O", null);
        }
        // the newest message that is not deleted or purged; file names sort by date
        foreach (string file in Directory.GetFiles(groupFolder, "*.txt").Where(f => Path.GetFileName(f) != "ControlFile.txt").OrderDescending())
        {
            Dictionary<string, string> messageDict;
            try
            {
                messageDict = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
            }
            catch
            {
                // an unreadable file is passed over, as the chat page does
                continue;
            }
            // The try above covers only reading and parsing. A missing F, D, O or T key throws out
            // of GetChat.
            if (messageDict["F"] == Message.MesFlagDeleted || messageDict["F"] == Message.MesFlagPurge)
            {
                continue;
            }
            chat.ChaHasMessage = true;
            // With no control file, upToDate is MinValue, so any message marks the chat as out of
            // synch.
            chat.ChaDiskOutOfSynch = Message.ParseSentDateTime(messageDict["D"]) > upToDate;
            chat.ChaLastMessageUser = await _jalsaLorService.GetMemberName(int.Parse(messageDict["O"]));
            chat.ChaLastMessageDatetime = GetMessageDate(Message.ParseSentDateTime(messageDict["D"]).ToLocalTime());
            chat.ChaLastMessagetext = messageDict["T"];
            break;
        }
        return chat;
    }

    [RelayCommand]
    private async Task GoToDetails(Chat chat)
    {
        if (chat == null)
        {
            return;
        }
        // Cleared before opening, so the chat is no longer marked when its page returns here.
        chat.ChaDiskOutOfSynch = false;
        _openedGroId = chat.ChaGroId;
        // ToList hands ChatPage a separate list, so clearing Chats on the next refresh does not
        // empty it.
        await Shell.Current.GoToAsync("ChatPage", true, new Dictionary<string, object>
        {
            { nameof(Chat), chat },
            { Chat.ChatList, Chats.ToList() }
        });
    }

    /// <summary>
    /// The file of one message in its group's folder: sent time and sequence, so that names sort by date
    /// </summary>
    public static string GetMessageFilename(string sentDateTime, string seq)
    {
        // The 21-digit timestamp comes first and the sequence is padded to 5 digits ("7" becomes
        // "00007"). Names therefore sort by time, then by sequence.
        return Message.ParseSentDateTime(sentDateTime).ToString("yyyyMMddHHmmssfffffff") + "_" + seq.PadLeft(5, '0') + ".txt";
    }

    /// <summary>
    /// The folder that keeps a group's messages and its control file
    /// </summary>
    public static string GetGroupFolder(string groId)
    {
        return Path.Combine(FileSystem.Current.AppDataDirectory, "Chats", groId);
    }

    /// <summary>
    /// Today's messages show their time, this week's their day, older ones their date
    /// </summary>
    public static string GetMessageDate(DateTime messageDate)
    {
        if (messageDate.Date == DateTime.Today)
        {
            return messageDate.ToString("h:mm tt");
        }
        // The comparison is strict: a message six days old shows its day name, one seven days old
        // shows its date.
        if (messageDate.Date > DateTime.Today.AddDays(-7))
        {
            return messageDate.ToString("dddd");
        }
        return messageDate.ToString("MMM d, yyyy");
    }
}
