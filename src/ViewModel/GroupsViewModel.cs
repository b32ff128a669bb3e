/*
 * Loads the current unit's groups into a bindable list and opens the group page either on a tapped
 * group or on a blank new group. GetGroups sets the group's unit id and queries by GroUniId, then
 * refills Groups from the query results in name order. Both navigation commands hand the Group
 * object to GroupPage under the key "Group". Only a member who was a chat master when the view
 * model was built can start a new group.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.View;
using JalsaLor.Models;
using Group = JalsaLor.Models.Group;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// The unit's groups; a chat master can add a new one
/// </summary>
public partial class GroupsViewModel : BaseViewModel
{
    /// <summary>
    /// Bound list that GetGroups clears and refills on each successful query.
    /// </summary>
    public ObservableCollection<Group> Groups { get; } = new();

    [ObservableProperty]
    private bool _isCM;

    private readonly JalsaLorService _jalsaLorService;
    private readonly Info _info;

    public GroupsViewModel(JalsaLorService jalsaLorService, Info info)
    {
        Title = AppResources.Groups;
        _jalsaLorService = jalsaLorService;
        _info = info;
        // Worked out once, in the constructor; while it is false, NewGroup returns without doing
        // anything.
        IsCM = Shared.IsChatMaster(info);
    }

    /// <summary>
    /// Read the unit's groups, sorted by name
    /// </summary>
    [RelayCommand]
    private async Task GetGroups()
    {
        // A refresh that arrives while a query is still running is dropped.
        if (IsBusy)
        {
            return;
        }
        try
        {
            IsBusy = true;
            Group group = await Info.NewGroup(_info);
            group.GroUniId = _info.MyMemberData.MyUnit.UniId;
            // The query filters on the GroUniId that was just set; its results come back in
            // QueryList and any failure in ErrorMessage.
            await group.Query("GroUniId");
            if (!string.IsNullOrEmpty(group.ErrorMessage))
            {
                await Shell.Current.DisplayAlert(AppResources.FetchError, group.ErrorMessage, AppResources.OK);
                return;
            }
            // The list is cleared only after a successful query, so a failed fetch leaves the
            // groups shown before.
            Groups.Clear();
            foreach (Group unitGroup in group.QueryList.Cast<Group>().OrderBy(g => g.GroName))
            {
                Groups.Add(unitGroup);
            }
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message, "GetGroups");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
            // IsRefreshing is also reset after the early return on a fetch error, so the refresh
            // indicator stops.
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Open the tapped group
    /// </summary>
    [RelayCommand]
    private async Task GoToDetails(Group group)
    {
        if (group == null)
        {
            return;
        }
        await Shell.Current.GoToAsync(nameof(GroupPage), true, new Dictionary<string, object>
        {
            { nameof(Group), group }
        });
    }

    /// <summary>
    /// Chat master: open the group page on a new group of the unit
    /// </summary>
    [RelayCommand]
    private async Task NewGroup()
    {
        if (!IsCM)
        {
            return;
        }
        try
        {
            Group group = await Info.NewGroup(_info);
            // The group page gets id 0 and an empty name, tied to the member's unit.
            group.GroId = 0;
            group.GroUniId = _info.MyMemberData.MyUnit.UniId;
            group.GroName = string.Empty;
            await Shell.Current.GoToAsync(nameof(GroupPage), true, new Dictionary<string, object>
            {
                { nameof(Group), group }
            });
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message, "NewGroup");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.ToString(), AppResources.OK);
        }
    }

    /// <summary>
    /// A swipe to the right goes back
    /// </summary>
    [RelayCommand]
    private async Task Swipe()
    {
        await Shell.Current.Navigation.PopAsync(true);
    }
}
