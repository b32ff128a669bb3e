using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.View;
using JalsaLor.Models;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// The member's settings: the Windows password (kept on the member), the last Windows login and the
/// notification choices (kept in Preferences, since the models hold none of them). The theme is kept
/// and applied by the page itself.
/// </summary>
public partial class SettingsViewModel : BaseViewModel
{
    // Preferences keys, beside "JalsaLorTheme" that the page and LoadingPage use
    private const string NotificationsKey = "JalsaLorNotifications";
    private const string MaximumFrequencyKey = "JalsaLorMaximumFrequency";
    private const string ASAPForModerationKey = "JalsaLorASAPForModeration";
    private const string NotifyOnWindowsLoginKey = "JalsaLorNotifyOnWindowsLogin";

    // The values kept under NotificationsKey
    private const string NotifyChatsAndReminders = "ChatsAndReminders";
    private const string NotifyRemindersOnly = "RemindersOnly";
    private const string NotifyNone = "None";

    [ObservableProperty]
    private string _password;

    [ObservableProperty]
    private string _reEnter;

    /// <summary>
    /// The generated setter also raises IsNotPassword, so bindings on both sides of the eye toggle
    /// refresh together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotPassword))]
    private bool _isPassword = true;

    public bool IsNotPassword => !IsPassword;

    [ObservableProperty]
    private string _lastLogin;

    [ObservableProperty]
    private bool _chatsAndReminders;

    [ObservableProperty]
    private bool _remindersOnly;

    [ObservableProperty]
    private bool _none;

    [ObservableProperty]
    private string _selectedMaximumFrequency;

    [ObservableProperty]
    private bool _aSAPForModeration;

    [ObservableProperty]
    private bool _notifyOnWindowsLogin;

    public Info MyInfo { get; }

    private readonly JalsaLorService _jalsaLorService;

    public SettingsViewModel(JalsaLorService jalsaLorService, Info info)
    {
        Title = AppResources.Settings;
        _jalsaLorService = jalsaLorService;
        MyInfo = info;

        // A value this class wrote makes exactly one of the three choices true; any other stored
        // value leaves all three false. Missing keys fall back to chats and reminders, no maximum
        // frequency, ASAP moderation on and no Windows login notice.
        string notifications = Preferences.Default.Get(NotificationsKey, NotifyChatsAndReminders);
        _chatsAndReminders = notifications == NotifyChatsAndReminders;
        _remindersOnly = notifications == NotifyRemindersOnly;
        _none = notifications == NotifyNone;
        _selectedMaximumFrequency = Preferences.Default.Get(MaximumFrequencyKey, string.Empty);
        _aSAPForModeration = Preferences.Default.Get(ASAPForModerationKey, true);
        _notifyOnWindowsLogin = Preferences.Default.Get(NotifyOnWindowsLoginKey, false);
    }

    /// <summary>
    /// Show the password as typed
    /// </summary>
    [RelayCommand]
    private void Eye()
    {
        IsPassword = false;
    }

    /// <summary>
    /// Hide the password again
    /// </summary>
    [RelayCommand]
    private void EyeOff()
    {
        IsPassword = true;
    }

    /// <summary>
    /// Both Save buttons of the page: refuse a password that was not entered the same twice,
    /// keep the notification choices, then save a newly entered Windows password on the member.
    /// </summary>
    [RelayCommand]
    private async Task SavePassword()
    {
        // A second tap while a save is still running is ignored.
        if (IsBusy)
        {
            return;
        }
        try
        {
            IsBusy = true;
            string password = Password ?? string.Empty;
            // A null field counts as empty, so two untouched fields match and pass. When they
            // differ nothing is written, not even the preferences.
            if (password != (ReEnter ?? string.Empty))
            {
                await Shell.Current.DisplayAlert(AppResources.WindowsPassword, AppResources.PasswordsDoNotMatch, AppResources.OK);
                return;
            }

            // RemindersOnly is checked before None, so it wins if both are true. With neither set,
            // chats and reminders is kept.
            string notifications = NotifyChatsAndReminders;
            if (RemindersOnly)
            {
                notifications = NotifyRemindersOnly;
            }
            else if (None)
            {
                notifications = NotifyNone;
            }
            Preferences.Default.Set(NotificationsKey, notifications);
            Preferences.Default.Set(MaximumFrequencyKey, SelectedMaximumFrequency ?? string.Empty);
            Preferences.Default.Set(ASAPForModerationKey, ASAPForModeration);
            Preferences.Default.Set(NotifyOnWindowsLoginKey, NotifyOnWindowsLogin);

            // An empty password saves only the preferences and leaves the member untouched.
            if (password != string.Empty)
            {
                // MemPassword is write-only: it travels with this update and is not kept on the device
                Member member = MyInfo.MyMemberData.MyMember;
                member.MemPassword = password;
                bool saved = await member.Update();
                // Cleared whether or not Update succeeded.
                member.MemPassword = null;
                if (!saved)
                {
                    _jalsaLorService.LogToServer(member.ErrorMessage);
                    await Shell.Current.DisplayAlert(AppResources.Error, member.ErrorMessage, AppResources.OK);
                    return;
                }
                // The fields are cleared only after a successful save, so a failed save can be
                // retried with the text still typed.
                Password = string.Empty;
                ReEnter = string.Empty;
            }
            await Shell.Current.DisplayAlert(AppResources.Settings, AppResources.SettingsSaved, AppResources.OK);
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message);
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.Message, AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Family information, for adults only
    /// </summary>
    [RelayCommand]
    private async Task GoToFamilyInformation()
    {
        // For youth the command does nothing, and they stay on this page.
        if (!MyInfo.MyMemberData.MyMember.MemAdult)
        {
            return;
        }
        await Shell.Current.GoToAsync(nameof(FamilyInfoPage), true);
    }
}
