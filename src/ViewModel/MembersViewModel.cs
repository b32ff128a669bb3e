using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.View;
using JalsaLor.Models;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// The unit's members: adults, youth or both, with their patrol and a mark for those without a cell phone number.
/// A chat master can add a member.
/// </summary>
public partial class MembersViewModel : BaseViewModel
{
    public ObservableCollection<Member> Members { get; } = new();

    /// <summary>
    /// Gates NewMember.
    /// </summary>
    [ObservableProperty]
    private bool _isEsCM;

    // the page's radio buttons: youth is checked first
    [ObservableProperty]
    private bool _selectAdults;

    [ObservableProperty]
    private bool _selectYouth = true;

    private readonly JalsaLorService _jalsaLorService;
    private readonly Info _info;

    public MembersViewModel(JalsaLorService jalsaLorService, Info info)
    {
        Title = AppResources.Members;
        _jalsaLorService = jalsaLorService;
        _info = info;
    }

    /// <summary>
    /// Read the unit's members that the radio buttons select, by patrol and name
    /// </summary>
    [RelayCommand]
    private async Task GetMembers()
    {
        if (IsBusy)
        {
            IsRefreshing = false;
            return;
        }
        try
        {
            IsBusy = true;
            List<Member> unitMembers = await _jalsaLorService.GetUnitMembers();
            // On a failed read the list keeps what it showed before; it is cleared only after a
            // successful read.
            if (unitMembers == null)
            {
                return;
            }
            Members.Clear();
            foreach (Member member in unitMembers
                         .Where(m => (m.MemAdult && SelectAdults) || (!m.MemAdult && SelectYouth))
                         .OrderBy(m => m.MemPatrol ?? string.Empty)
                         .ThenBy(m => m.MemFirst)
                         .ThenBy(m => m.MemLast))
            {
                // the list marks a member without a cell phone number
                member.ShowDeleteOnMemberPage = string.IsNullOrWhiteSpace(member.MemPhoneEncrypted);
                Members.Add(member);
            }
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message, "GetMembers");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Open the tapped member, as on file now
    /// </summary>
    [RelayCommand]
    private async Task GoToDetails(Member member)
    {
        await OpenMemberAsOnFile(_jalsaLorService, _info, member);
    }

    /// <summary>
    /// Chat master: open the member page on a new member of the unit; the page asks adult or youth
    /// </summary>
    [RelayCommand]
    private async Task NewMember()
    {
        if (!IsEsCM)
        {
            return;
        }
        try
        {
            Member member = await Info.NewMember(_info);
            // MemId 0 makes the member page treat this as new: its title, and family links held
            // back until the save.
            member.MemId = 0;
            // Save also fills the unit when it is 0; setting it here fixes it to the user's unit
            // from the start.
            member.MemUniId = _info.MyMemberData.MyUnit.UniId;
            await Shell.Current.GoToAsync(nameof(MemberPage), true, new Dictionary<string, object>
            {
                { nameof(Member), member }
            });
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message, "NewMember");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
    }
}
