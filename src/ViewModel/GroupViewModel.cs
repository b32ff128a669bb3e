/*
 * Edits one group of the unit. The page hands the group in through navigation, GetGroupMembers
 * reads its members from the server into the adults and youth lists, and commands add, remove,
 * rename, save, delete or list them. _savedName and _savedReadOnly hold the group as it is on the
 * server; save, cancel and reload compare the page against them. For a saved group (GroId not 0),
 * each member change goes to the server at once and the member gets a SignalR notice through Info.
 * For a new group, the lists stay on the page until SaveGroupEdit inserts the group and then its
 * members.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalsaLor.Common;
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.View;
using JalsaLor.Models;
using Group = JalsaLor.Models.Group;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// One group: its name, its adults and youth (each read-only or not), and its event if it has one.
/// Members of an existing group are added and removed at once; those of a new group when it is saved.
/// </summary>
[QueryProperty(nameof(CurrentGroup), nameof(Group))]
public partial class GroupViewModel : BaseViewModel
{
    /// <summary>
    /// Names longer than this are cut to 30 characters by SaveGroupEdit rather than refused.
    /// </summary>
    private const int MaxGroupNameLength = 30;
    /// <summary>
    /// Together with the unit's own name, this is the group name that KeepsItsName protects from
    /// renaming and deleting.
    /// </summary>
    private const string ModeratorsGroupName = "Moderators";

    [ObservableProperty]
    private Group _currentGroup;

    [ObservableProperty]
    private string _eventTitle;

    [ObservableProperty]
    private bool _hasEvent;

    [ObservableProperty]
    private DateTime _lastUpdateTime;

    [ObservableProperty]
    private bool _showAdults = true;

    [ObservableProperty]
    private bool _showYouth = true;

    [ObservableProperty]
    private bool _isCM;

    [ObservableProperty]
    private bool _isNotCM;

    /// <summary>
    /// Set from IsCM in the constructor. It gates adding and removing members, and is copied into
    /// each row's ShowDeleteOnMemberPage.
    /// </summary>
    [ObservableProperty]
    private bool _canEdit;

    public ObservableCollection<Member> AdultMembers { get; } = new();
    public ObservableCollection<Member> YouthMembers { get; } = new();

    public Info MyInfo { get; }

    // The page reads the unit's events through it
    public readonly JalsaLorService jalsaLorService;

    /// <summary>
    /// The group name as on the server. It is set when a group arrives and after a successful save,
    /// and is put back on cancel or when a protected group is saved.
    /// </summary>
    private string _savedName;
    /// <summary>
    /// Maps a member id to that member's read-only flag as on the server. An id is present only
    /// while the member is known to be in the saved group, so SaveGroupEdit inserts the members
    /// missing from it and updates those whose flag differs from the page. For a new group it stays
    /// empty until the group is saved.
    /// </summary>
    private readonly Dictionary<int, bool> _savedReadOnly = new();

    public GroupViewModel(JalsaLorService jalsaLorService, Info info)
    {
        this.jalsaLorService = jalsaLorService;
        MyInfo = info;
        IsCM = Shared.IsChatMaster(info);
        IsNotCM = !IsCM;
        CanEdit = IsCM;
    }

    /// <summary>
    /// A group handed in by navigation starts from a clean page. Its name becomes the saved name,
    /// and the lists, flags and event of the previous group are dropped; a null group leaves
    /// _savedName null.
    /// </summary>
    partial void OnCurrentGroupChanged(Group value)
    {
        _savedName = value?.GroName;
        _savedReadOnly.Clear();
        AdultMembers.Clear();
        YouthMembers.Clear();
        EventTitle = string.Empty;
        HasEvent = false;
    }

    /// <summary>
    /// The unit's group and Moderators keep their names and cannot be deleted
    /// </summary>
    private bool KeepsItsName => _savedName == MyInfo.MyMemberData.MyUnit.UniName || _savedName == ModeratorsGroupName;

    /// <summary>
    /// Read the group's members into the adults and youth lists; read-only changes not saved yet stay
    /// </summary>
    public async Task GetGroupMembers()
    {
        try
        {
            // A new group (GroId 0) has nothing on the server, so its lists are kept as the page
            // built them.
            if (CurrentGroup == null || CurrentGroup.GroId == 0)
            {
                return;
            }

            // Flags toggled on the page but not yet saved are the members whose MemReadOnly
            // differs from _savedReadOnly. For example, a member saved as false and switched to
            // true on the page keeps true on the reloaded row below.
            Dictionary<int, bool> editedReadOnly = AdultMembers.Concat(YouthMembers)
                .Where(m => _savedReadOnly.TryGetValue(m.MemId, out bool saved) && saved != m.MemReadOnly)
                .ToDictionary(m => m.MemId, m => m.MemReadOnly);

            GroupMember groupMember = await Info.NewGroupMember(MyInfo);
            groupMember.GrmGroId = CurrentGroup.GroId;
            await groupMember.Query("GrmGroId");
            if (!string.IsNullOrEmpty(groupMember.ErrorMessage))
            {
                await Shell.Current.DisplayAlert(AppResources.FetchError, groupMember.ErrorMessage, AppResources.OK);
                return;
            }

            List<Member> members = new List<Member>();
            // The saved flags are rebuilt from the server's rows, so members removed elsewhere
            // drop out and members added elsewhere come in.
            _savedReadOnly.Clear();
            foreach (GroupMember gm in groupMember.QueryList)
            {
                _savedReadOnly[gm.GrmMemId] = gm.GrmReadonly;
                Member member = await GetDisplayMember(gm);
                if (editedReadOnly.TryGetValue(gm.GrmMemId, out bool readOnly))
                {
                    member.MemReadOnly = readOnly;
                }
                members.Add(member);
            }

            AdultMembers.Clear();
            YouthMembers.Clear();
            // Rows are sorted by first name and then last name, then split by MemAdult. The lists
            // are cleared only after every row has been read, so an error while reading leaves the
            // old lists showing.
            foreach (Member member in members.OrderBy(m => m.MemFirst).ThenBy(m => m.MemLast))
            {
                if (member.MemAdult)
                {
                    AdultMembers.Add(member);
                }
                else
                {
                    YouthMembers.Add(member);
                }
            }
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "GetGroupMembers");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
    }

    /// <summary>
    /// A row of the adults or youth list: the member's name, with the group's read-only flag
    /// </summary>
    private async Task<Member> GetDisplayMember(GroupMember gm)
    {
        Member member = await Info.NewMember(MyInfo);
        member.MemId = gm.GrmMemId;
        // The name is taken from the unit's names where it is found there. Otherwise the member
        // record is fetched; if that also fails, the name from GetMemberName goes into MemFirst
        // and the adult flag comes from the group row.
        MemName name = await jalsaLorService.GetUnitMemberName(gm.GrmMemId);
        if (name != null)
        {
            member.MemFirst = name.MemFirst;
            member.MemLast = name.MemLast;
            member.MemTitle = name.MemTitle;
            member.MemAdult = name.MemAdult;
        }
        else if (!await member.Fetch())
        {
            member.MemFirst = await jalsaLorService.GetMemberName(gm.GrmMemId);
            member.MemLast = string.Empty;
            member.MemAdult = gm.GrmMemAdult;
        }
        // The read-only flag shown is the group row's, not a flag of the member record.
        member.MemReadOnly = gm.GrmReadonly;
        member.ShowDeleteOnMemberPage = CanEdit;
        return member;
    }

    [RelayCommand]
    private async Task AddAdultToGroup()
    {
        await AddMembers(true);
    }

    [RelayCommand]
    private async Task AddYouthToGroup()
    {
        await AddMembers(false);
    }

    /// <summary>
    /// Choose adults or youth of the unit, each read-only or not, and add them to the group
    /// </summary>
    private async Task AddMembers(bool adults)
    {
        // Only a chat master adds members, and never while another command is running.
        if (IsBusy || !CanEdit)
        {
            return;
        }
        try
        {
            ObservableCollection<Member> members = adults ? AdultMembers : YouthMembers;
            // The choices are the unit members of the requested kind who are not already in the
            // list, in first-name and then last-name order. When none are left, no popup opens.
            Dictionary<int, MemName> shortList = new Dictionary<int, MemName>();
            foreach (KeyValuePair<int, MemName> item in (await jalsaLorService.GetUnitNames(adults))
                .OrderBy(i => i.Value.MemFirst).ThenBy(i => i.Value.MemLast))
            {
                if (!members.Any(m => m.MemId == item.Key))
                {
                    shortList.Add(item.Key, item.Value);
                }
            }
            if (shortList.Count == 0)
            {
                return;
            }

            var popup = new PopupGroupMembers(shortList);
            var result = await Shell.Current.CurrentPage.ShowPopupAsync(popup);
            // A cancelled popup or an empty selection changes nothing.
            if (result is not List<MemName> selected || selected.Count == 0)
            {
                return;
            }

            IsBusy = true;
            if (CurrentGroup.GroId == 0)
            {
                // New group: its members are inserted when it is saved
                foreach (MemName mem in selected)
                {
                    Member member = await Info.NewMember(MyInfo);
                    member.MemId = mem.MemId;
                    member.MemFirst = mem.MemFirst;
                    member.MemLast = mem.MemLast;
                    member.MemTitle = mem.MemTitle;
                    member.MemAdult = adults;
                    member.MemReadOnly = mem.MemReadonly;
                    member.ShowDeleteOnMemberPage = CanEdit;
                    InsertByName(members, member);
                }
                return;
            }

            foreach (MemName mem in selected)
            {
                // Stops at the first failed insert, whose error has already been shown. The reload
                // below then shows which members did get in.
                if (!await InsertGroupMember(mem.MemId, mem.MemReadonly, !adults))
                {
                    break;
                }
            }
            // Reloads from the server so the lists show the group as it now is.
            await GetGroupMembers();
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "AddMembers");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Insert one member into the saved group and tell the member; a youth whose parents are to be copied in brings them
    /// </summary>
    private async Task<bool> InsertGroupMember(int memId, bool readOnly, bool youth)
    {
        // The group member row to insert. Only when Fetch does not find the row is the
        // InsertGroupAdultMember join run, with the group id, member id, read-only flag as 1 or 0,
        // and the signed-in member as the one who added.
        GroupMember groupMember = await Info.NewGroupMember(MyInfo);
        groupMember.GrmGroId = CurrentGroup.GroId;
        groupMember.GrmMemId = memId;
        groupMember.GrmReadonly = readOnly;
        // one in the group already (a youth whose parents a stopped save did not copy in) is not inserted again
        if (!await groupMember.Fetch() && !await groupMember.Join(Constants.QueryJoins.InsertGroupAdultMember, groupMember.GrmGroId, groupMember.GrmMemId,
                Convert.ToInt32(groupMember.GrmReadonly), MyInfo.MyMemberData.MyMember.MemId))
        {
            jalsaLorService.LogToServer("Add member: " + groupMember.GrmGroId + "-" + memId + " " + groupMember.ErrorMessage, "InsertGroupMember");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, groupMember.ErrorMessage, AppResources.OK);
            return false;
        }
        // Recorded as saved, so SaveGroupEdit neither inserts the member again nor sees a flag
        // change for it.
        _savedReadOnly[memId] = readOnly;
        // Sends a SignalR notice about this group to the added member.
        await MyInfo.SignalrSendTransient("G", "Group" + CurrentGroup.GroId, memId);

        if (!youth)
        {
            return true;
        }
        Member youthMember = await Info.NewMember(MyInfo);
        youthMember.MemId = memId;
        // A youth whose record has MemCopyInParents set brings the parents in through the service.
        // A youth whose record fails to fetch stays in the group without parents.
        if (await youthMember.Fetch() && youthMember.MemCopyInParents)
        {
            // The youth stays in the group even when copying the parents fails. The method still
            // returns false, so every caller stops at that point.
            string error = await jalsaLorService.CopyInParents(CurrentGroup.GroId, memId);
            if (!string.IsNullOrEmpty(error))
            {
                _savedReadOnly.Remove(memId); // so that the next save of a new group copies them in
                await Shell.Current.DisplayAlert(AppResources.ApplicationError, error, AppResources.OK);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Remove an adult, refused where fewer adults than the unit requires would remain
    /// </summary>
    public async Task DeleteGroupAdult(int memId)
    {
        if (IsBusy || !CanEdit)
        {
            return;
        }
        try
        {
            IsBusy = true;
            // Only a member shown in the adults list is removed; an id that is not there does
            // nothing.
            Member member = AdultMembers.FirstOrDefault(m => m.MemId == memId);
            if (member == null)
            {
                return;
            }
            // For a new group, only the row on the page is removed.
            if (CurrentGroup.GroId == 0)
            {
                AdultMembers.Remove(member);
                return;
            }

            // count the adults in the group
            Group countGroup = await Info.NewGroup(MyInfo);
            // CheckAdultCount returns the group with GroAdultCount, the number of adults in it
            // now.
            if (!await countGroup.Join(Constants.QueryJoins.CheckAdultCount, CurrentGroup.GroId))
            {
                await Shell.Current.DisplayAlert(AppResources.FetchError, countGroup.ErrorMessage, AppResources.OK);
                return;
            }
            int adultCount = 0;
            if (countGroup.QueryList != null && countGroup.QueryList.Count > 0)
            {
                // The number of adults left after the removal. For example, 3 adults with a
                // UniAuditReq of 2 leave 2, which is allowed; 2 adults leave 1, which is refused.
                // When no row comes back, 0 adults are counted as left.
                adultCount = ((Group)countGroup.QueryList[0]).GroAdultCount - 1;
            }
            if (adultCount < MyInfo.MyMemberData.MyUnit.UniAuditReq)
            {
                await Shell.Current.DisplayAlert(AppResources.YouthProtectionRule,
                    string.Format(AppResources.FewerAdultsThanRequired, MyInfo.MyMemberData.MyUnit.UniAuditReq), AppResources.OK);
                return;
            }

            // The row leaves the list only when the server removal succeeded.
            if (await DeleteGroupMember(member))
            {
                AdultMembers.Remove(member);
            }
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "DeleteGroupAdult");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Remove a youth
    /// </summary>
    public async Task DeleteGroupYouth(int memId)
    {
        if (IsBusy || !CanEdit)
        {
            return;
        }
        try
        {
            IsBusy = true;
            Member member = YouthMembers.FirstOrDefault(m => m.MemId == memId);
            if (member == null)
            {
                return;
            }
            // Youth have no count check. For a new group the row is simply removed.
            if (CurrentGroup.GroId == 0 || await DeleteGroupMember(member))
            {
                YouthMembers.Remove(member);
            }
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "DeleteGroupYouth");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Remove one member from the saved group and tell the member
    /// </summary>
    private async Task<bool> DeleteGroupMember(Member member)
    {
        GroupMember groupMember = await Info.NewGroupMember(MyInfo);
        groupMember.GrmGroId = CurrentGroup.GroId;
        groupMember.GrmMemId = member.MemId;
        // The same join removes youth as well as adults; it takes only the group id and the member
        // id.
        if (!await groupMember.Join(Constants.QueryJoins.DeleteGroupAdultMember, groupMember.GrmGroId, groupMember.GrmMemId))
        {
            jalsaLorService.LogToServer("Remove member: " + groupMember.GrmGroId + "-" + groupMember.GrmMemId + " " + groupMember.ErrorMessage, "DeleteGroupMember");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, groupMember.ErrorMessage, AppResources.OK);
            return false;
        }
        // The member is no longer in the saved group, so its saved flag is removed.
        _savedReadOnly.Remove(member.MemId);
        await MyInfo.SignalrSendTransient("G", "Group" + groupMember.GrmGroId, member.MemId);
        return true;
    }

    /// <summary>
    /// Save the name (and the members of a new group, or the read-only changes of an existing one), then go back
    /// </summary>
    [RelayCommand]
    private async Task SaveGroupEdit()
    {
        // This checks IsCM rather than CanEdit.
        if (IsBusy || !IsCM)
        {
            return;
        }
        try
        {
            IsBusy = true;
            bool newGroup = CurrentGroup.GroId == 0;
            // A protected saved group gets its saved name back whatever was typed, so an attempt
            // to rename it is dropped without a message.
            if (!newGroup && KeepsItsName)
            {
                CurrentGroup.GroName = _savedName;
            }
            // The name is trimmed and cut to MaxGroupNameLength. For example, "  Den 4  " becomes
            // "Den 4", and a 35-character name keeps its first 30 characters. A null or blank name
            // is refused.
            string name = (CurrentGroup.GroName ?? string.Empty).Trim();
            if (name.Length > MaxGroupNameLength)
            {
                name = name.Substring(0, MaxGroupNameLength);
            }
            if (name == string.Empty)
            {
                await Shell.Current.DisplayAlert(AppResources.Error, AppResources.GroupNameCannotBeBlank, AppResources.OK);
                return;
            }
            CurrentGroup.GroName = name;

            // Adults come first in this list, which is the order the insert loop below relies on.
            List<Member> members = AdultMembers.Concat(YouthMembers).ToList();
            if (newGroup)
            {
                // The group is inserted under the signed-in member's unit, and then its members
                // are inserted. At the first failure the loop stops and the page stays open.
                CurrentGroup.GroUniId = MyInfo.MyMemberData.MyUnit.UniId;
                if (!await CurrentGroup.Insert())
                {
                    await Shell.Current.DisplayAlert(AppResources.ApplicationError, CurrentGroup.ErrorMessage, AppResources.OK);
                    return;
                }
                // adults first, so that parents copied in with a youth are not inserted twice
                foreach (Member member in members)
                {
                    if (!await InsertGroupMember(member.MemId, member.MemReadOnly, !member.MemAdult))
                    {
                        return;
                    }
                }
            }
            else
            {
                if (!await CurrentGroup.Update())
                {
                    await Shell.Current.DisplayAlert(AppResources.ApplicationError, CurrentGroup.ErrorMessage, AppResources.OK);
                    return;
                }
                // A rename is judged against the name as last saved. When the name changed, every
                // member gets a notice, even members whose flag did not change.
                bool renamed = name != _savedName;
                foreach (Member member in members)
                {
                    // one that the save of this new group did not get to, as it stopped at a failure
                    if (!_savedReadOnly.ContainsKey(member.MemId) && !await InsertGroupMember(member.MemId, member.MemReadOnly, !member.MemAdult))
                    {
                        return;
                    }
                    bool readOnlyChanged = _savedReadOnly.TryGetValue(member.MemId, out bool savedReadOnly) && savedReadOnly != member.MemReadOnly;
                    if (readOnlyChanged)
                    {
                        GroupMember groupMember = await Info.NewGroupMember(MyInfo);
                        groupMember.GrmGroId = CurrentGroup.GroId;
                        groupMember.GrmMemId = member.MemId;
                        // The row is fetched from the server, and only GrmReadonly is changed
                        // before Update.
                        if (!await groupMember.Fetch())
                        {
                            await Shell.Current.DisplayAlert(AppResources.FetchError, groupMember.ErrorMessage, AppResources.OK);
                            return;
                        }
                        groupMember.GrmReadonly = member.MemReadOnly;
                        if (!await groupMember.Update())
                        {
                            await Shell.Current.DisplayAlert(AppResources.ApplicationError, groupMember.ErrorMessage, AppResources.OK);
                            return;
                        }
                        // Recorded so that a later save does not write this flag again.
                        _savedReadOnly[member.MemId] = member.MemReadOnly;
                    }
                    if (readOnlyChanged || renamed)
                    {
                        await MyInfo.SignalrSendTransient("G", "Group" + CurrentGroup.GroId, member.MemId);
                    }
                }
            }
            // This is reached only when every step has succeeded, and the page then closes.
            _savedName = name;

            await Shell.Current.Navigation.PopAsync(true);
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "SaveGroupEdit");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Go back without saving the name or the read-only changes
    /// </summary>
    [RelayCommand]
    private async Task CancelGroupEdit()
    {
        // Only a saved group has a name on the server to go back to. A new group is simply not
        // inserted.
        if (CurrentGroup != null && CurrentGroup.GroId > 0)
        {
            CurrentGroup.GroName = _savedName;
        }
        await Shell.Current.Navigation.PopAsync(true);
    }

    /// <summary>
    /// Chat master: delete the group after asking, and tell its members
    /// </summary>
    [RelayCommand]
    private async Task DeleteGroup()
    {
        // Only a chat master deletes, only a saved group can be deleted, and never the unit's own
        // group or Moderators.
        if (IsBusy || !IsCM || CurrentGroup.GroId == 0 || KeepsItsName)
        {
            return;
        }
        try
        {
            if (!await Shell.Current.DisplayAlert(AppResources.Delete, AppResources.DeleteThisGroup, AppResources.Yes, AppResources.No))
            {
                return;
            }
            IsBusy = true;
            // The group id and member ids are taken before the delete, and the notices go out only
            // after the delete succeeds.
            int groId = CurrentGroup.GroId;
            List<int> memIds = AdultMembers.Concat(YouthMembers).Select(m => m.MemId).ToList();
            if (!await CurrentGroup.Delete())
            {
                await Shell.Current.DisplayAlert(AppResources.ApplicationError, CurrentGroup.ErrorMessage, AppResources.OK);
                return;
            }
            foreach (int memId in memIds)
            {
                await MyInfo.SignalrSendTransient("G", "Group" + groId, memId);
            }

            await Shell.Current.Navigation.PopAsync(true);
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "DeleteGroup");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Show the group's members as a table: name, adult, read-only
    /// </summary>
    [RelayCommand]
    private async Task Audit()
    {
        try
        {
            // The first row holds the group name and the second the headings, followed by one row
            // per member, with adults before youth.
            List<List<string>> table = new List<List<string>>
            {
                new List<string> { CurrentGroup.GroName },
                new List<string> { AppResources.Member, AppResources.Adult, AppResources.ReadOnly }
            };
            foreach (Member member in AdultMembers.Concat(YouthMembers))
            {
                table.Add(new List<string>
                {
                    member.MemFirst + " " + member.MemLast,
                    member.MemAdult ? AppResources.Yes : AppResources.No,
                    member.MemReadOnly ? AppResources.Yes : AppResources.No
                });
            }
            await Shell.Current.CurrentPage.ShowPopupAsync(new PopupPage(table));
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "Audit");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
    }

    /// <summary>
    /// Who last updated the group
    /// </summary>
    [RelayCommand]
    private async Task ShowLastUpdateUser(int memId)
    {
        // The page passes in the id of the member who last updated the group.
        await DisplayLastUpdateUser(jalsaLorService, memId);
    }
}
