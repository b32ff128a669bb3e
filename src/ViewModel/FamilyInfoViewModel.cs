using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using JalsaLor.Common;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Models;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// Family information (from Settings, adults only): the signed-in adult's family in the unit with their phone
/// numbers. Tapping a family member opens the member page, where a parent enters a youth's cell phone number.
/// </summary>
public partial class FamilyInfoViewModel : BaseViewModel
{
    public ObservableCollection<Member> Members { get; } = new();

    private readonly JalsaLorService _jalsaLorService;
    private readonly Info _info;

    public FamilyInfoViewModel(JalsaLorService jalsaLorService, Info info)
    {
        Title = AppResources.FamilyInformation;
        _jalsaLorService = jalsaLorService;
        _info = info;
    }

    /// <summary>
    /// Read the family: the member and everyone linked through parents and children
    /// </summary>
    [RelayCommand]
    public async Task GetFamilyMembers()
    {
        if (IsBusy)
        {
            // IsRefreshing is reset even when busy, so the pull-to-refresh indicator stops.
            IsRefreshing = false;
            return;
        }
        try
        {
            IsBusy = true;
            List<Member> family = await _jalsaLorService.GetFamilyMembers(Constants.QueryJoins.FamilyMembers, _info.MyMemberData.MyMember.MemId);
            // A null result leaves the list as it was. The finally block still clears both flags.
            if (family == null)
            {
                return;
            }
            Members.Clear();
            foreach (Member member in family)
            {
                // the list is for display only: a tap opens the member as on file
                if (string.IsNullOrWhiteSpace(member.MemPhoneEncrypted))
                {
                    member.MemPhoneEncrypted = AppResources.NoCellPhoneNumber;
                }
                Members.Add(member);
            }
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message, "GetFamilyMembers");
            // The alert shows the full exception text, stack included, while the server log gets
            // only the message.
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Open the tapped family member, as on file now
    /// </summary>
    [RelayCommand]
    private async Task GoToDetails(Member member)
    {
        await OpenMemberAsOnFile(_jalsaLorService, _info, member);
    }

    [RelayCommand]
    private async Task Privacy(string address)
    {
        await OpenInBrowser(_jalsaLorService, AppResources.Privacy, address);
    }

    [RelayCommand]
    private async Task Tap(string address)
    {
        await OpenInBrowser(_jalsaLorService, AppResources.TermsOfUse, address);
    }
}
