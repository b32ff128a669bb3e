using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalsaLor.Common;
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Models;
using OneSignalSDK.DotNet;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// The start: signing in on the first start with the cell phone number and a one-time password
/// (later starts sign in from the stored secrets in LoadingPage.Loading_Loaded)
/// </summary>
public partial class LoadingViewModel : BaseViewModel
{
    /// <summary>
    /// This is both the fewest digits accepted and the length of the local part that FormatPhone
    /// splits off.
    /// </summary>
    private const int MinPhoneDigits = 10;
    private const string ServerDown = "JalsaLor server is currently unavailable, please try later";
    private const string InternetDown = "Internet is currently unavailable, please try later";

    /// <summary>
    /// The number the one-time password was sent to, formatted
    /// </summary>
    [ObservableProperty]
    private string _phoneNumber;

    [ObservableProperty]
    private bool _enablePhone = true;

    [ObservableProperty]
    private bool _enableTwoFactor;

    public Info MyInfo { get; }

    private readonly JalsaLorService _jalsaLorService;

    // the member found for the phone number and the phone's index (hash) that signs in
    private int _memId;
    private string _phoneIndex;

    public LoadingViewModel(JalsaLorService jalsaLorService, Info info)
    {
        Title = AppResources.JalsaLor;
        _jalsaLorService = jalsaLorService;
        MyInfo = info;
    }

    /// <summary>
    /// Look the typed phone number up; the server sends a one-time password when exactly one member has it
    /// </summary>
    /// <param name="phoneNumber">the phone number entry</param>
    public async Task LookupPhone(Entry phoneNumber)
    {
        if (IsBusy)
        {
            return;
        }
        try
        {
            IsBusy = true;
            // Spaces, dashes, brackets and letters are dropped; only ASCII digits count.
            string digits = new string((phoneNumber.Text ?? string.Empty).Where(char.IsAsciiDigit).ToArray());
            if (digits.Length < MinPhoneDigits)
            {
                await Shell.Current.DisplayAlert(AppResources.ReEnter, AppResources.PleaseEnterYourPhone, AppResources.OK);
                return;
            }

            // before sign-in there is no member: a member 0 without a token lets Info.NewMember work
            if (MyInfo.MyMemberData.MyMember == null)
            {
                MyInfo.MyMemberData.MyMember = new Member("") { MemId = 0 };
            }

            // This is the same hash of the digits alone that the import stores as MemPhoneIndex.
            string phoneIndex = Shared.ComputePhoneHash(digits);
            // On success the number is locked and the one-time password entry is opened.
            if (await FindMember(phoneIndex))
            {
                _phoneIndex = phoneIndex;
                PhoneNumber = FormatPhone(digits);
                EnablePhone = false;
                EnableTwoFactor = true;
            }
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
    /// Look the phone number up again: the server sends a new one-time password
    /// </summary>
    public async Task Resend()
    {
        // Resend works only after a lookup that found exactly one member.
        if (IsBusy || string.IsNullOrEmpty(_phoneIndex))
        {
            return;
        }
        try
        {
            IsBusy = true;
            // FindMember shows any message itself.
            await FindMember(_phoneIndex);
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
    /// Sign in with the one-time password; on success store the secrets, load the member and open the first page
    /// </summary>
    /// <param name="oneTimePassword">the one-time password entry</param>
    public async Task CheckTwoFactor(Entry oneTimePassword)
    {
        if (IsBusy || string.IsNullOrEmpty(_phoneIndex))
        {
            return;
        }
        try
        {
            IsBusy = true;
            // The sign-in name is the phone index, never the number itself.
            AuthUser aut = new AuthUser
            {
                AutName = _phoneIndex,
                AutPasswordXam = (oneTimePassword.Text ?? string.Empty).Trim(),
                RefreshTokenMethod = MyInfo.RefreshToken
            };
            if (!await aut.Login())
            {
                // A server-down or internet-down message takes precedence over asking for the
                // password again.
                if (!await ShowServerDown(aut.ErrorMessage))
                {
                    await Shell.Current.DisplayAlert(AppResources.ReEnter, AppResources.PleaseEnterTheOne, AppResources.OK);
                }
                return;
            }

            // When the server gives no numeric id, the member found by the phone lookup is used.
            int memId = int.TryParse(aut.AutId, out int autId) ? autId : _memId;
            string token = aut.AutAccessToken;
            // the server gives the token's expiration as the lockout end; Info.RefreshToken needs one
            DateTime? expiration = aut.AutLockoutEnd == default ? null : aut.AutLockoutEnd;
            // The secrets are saved before the member data is read, so a failed read below returns
            // with them already saved.
            await Info.SetAppSecrets(Info.AppSecrets.AppStatusNormal, memId, expiration, token);

            var data = await MyInfo.Get();
            if (data == null || !string.IsNullOrEmpty(data.ErrorMessage))
            {
                if (data == null || !await ShowServerDown(data.ErrorMessage))
                {
                    await Shell.Current.DisplayAlert(AppResources.ApplicationError, data?.ErrorMessage ?? AppResources.PleaseExitAndRestartJalsaLor, AppResources.OK);
                }
                return;
            }
            EnableTwoFactor = false;
            // Registration comes only after the data is read, since it uses MyMember and MyUnit.
            RegisterNotifications();

            Shell.SetTabBarIsVisible(Application.Current.MainPage, true);
            // A member with children who still need a phone number goes to Settings first.
            var members = await _jalsaLorService.GetFamilyMembers(Constants.QueryJoins.ChildrenNeedingPhoneNumbers, memId);
            if (members != null && members.Count > 0)
            {
                await Shell.Current.DisplayAlert(AppResources.SetupNeeded, AppResources.PleaseEnterYouthPhone, AppResources.OK);
                await Shell.Current.GoToAsync("//SettingsPage", true);
                return;
            }
            await Shell.Current.GoToAsync("//ChatsPage", true);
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
    /// Open the terms of use
    /// </summary>
    [RelayCommand]
    private async Task Tap(string url)
    {
        await OpenUrl(url);
    }

    /// <summary>
    /// Open the privacy statement
    /// </summary>
    [RelayCommand]
    private async Task Privacy(string url)
    {
        await OpenUrl(url);
    }

    private async Task OpenUrl(string url)
    {
        try
        {
            await Launcher.Default.OpenAsync(new Uri(url));
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.Message, AppResources.OK);
        }
    }

    /// <summary>
    /// Look up the members with this phone index (the server sends the one-time password when it finds exactly one)
    /// </summary>
    /// <returns>true when exactly one member has the number</returns>
    private async Task<bool> FindMember(string phoneIndex)
    {
        Member mem = await _jalsaLorService.LookupPhone(phoneIndex);
        if (!string.IsNullOrEmpty(mem.ErrorMessage))
        {
            if (!await ShowServerDown(mem.ErrorMessage))
            {
                await Shell.Current.DisplayAlert(AppResources.FetchError, mem.ErrorMessage, AppResources.OK);
            }
            return false;
        }
        if (mem.QueryList == null || mem.QueryList.Count == 0)
        {
            await Shell.Current.DisplayAlert(AppResources.ReEnter, AppResources.PhoneNumberNotOnFile, AppResources.OK);
            return false;
        }
        if (mem.QueryList.Count > 1)
        {
            await Shell.Current.DisplayAlert(AppResources.ReEnter, AppResources.PhoneNumberOnFileMoreThanOnce, AppResources.OK);
            return false;
        }
        // The id is kept for CheckTwoFactor, for when the sign-in gives no numeric id.
        _memId = ((Member)mem.QueryList[0]).MemId;
        return true;
    }

    /// <summary>
    /// The messages of an unavailable server or internet, as LoadingPage shows them
    /// </summary>
    /// <returns>true when the error was one of them</returns>
    private static async Task<bool> ShowServerDown(string errorMessage)
    {
        // The error texts are compared exactly. Any other wording is left to the caller's message.
        if (errorMessage == ServerDown)
        {
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, AppResources.JalsalorServerDown, AppResources.OK);
            return true;
        }
        if (errorMessage == InternetDown)
        {
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, AppResources.InternetUnavailable, AppResources.OK);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Push notifications for the member now signed in, as LoadingPage does on later starts
    /// </summary>
    private void RegisterNotifications()
    {
        // There are no push notifications on Windows.
        if (OperatingSystem.IsWindows())
        {
            return;
        }
        Shared.Info = MyInfo;
        Shared.JalsaLorService = _jalsaLorService;
        // The push user is M followed by the member id, tagged U with the unit id.
        OneSignal.Login("M" + MyInfo.MyMemberData.MyMember.MemId.ToString());
        OneSignal.User.AddTag("U", MyInfo.MyMemberData.MyUnit.UniId.ToString());
        OneSignal.Notifications.Clicked += Shared.OnNotificationsClick;
        OneSignal.Notifications.WillDisplay += Shared.OnNotificationWillShow;
    }

    /// <summary>
    /// 5555550123 as 555-555-0123; digits beyond ten lead as the country code
    /// </summary>
    private static string FormatPhone(string digits)
    {
        // LookupPhone checked for at least ten digits. 15555550123 becomes +1 555-555-0123.
        string local = digits.Substring(digits.Length - MinPhoneDigits);
        string formatted = local.Substring(0, 3) + "-" + local.Substring(3, 3) + "-" + local.Substring(6);
        if (digits.Length > MinPhoneDigits)
        {
            formatted = "+" + digits.Substring(0, digits.Length - MinPhoneDigits) + " " + formatted;
        }
        return formatted;
    }
}
