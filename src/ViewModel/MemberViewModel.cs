/*
 * Edits one member received through Shell navigation as the "Member" query parameter. Assigning
 * CurrentMember clears the family list, hides the stored phone behind the OnFile text and sets the
 * title and family label. GetFamily then lists the parents of a youth or the children of an adult.
 * AddFamily and DeleteFamily write YouthParent rows at once for a saved member, but for a new
 * member (MemId 0) only change the list, and Save inserts those rows after inserting the member.
 * Save and PassOnChanges compare against OriginalPhoneNumber and the Orig* properties, which this
 * class only reads.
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
/// One member: the member's information, the family (parents for a youth, children for an adult) and who updated it last.
/// The phone number travels as MemPhoneIndex (its hash) and shows as on file. Family links of an existing member are
/// added and removed at once; those of a new member when it is saved.
/// </summary>
[QueryProperty(nameof(CurrentMember), nameof(Member))]
public partial class MemberViewModel : BaseViewModel
{
    /// <summary>
    /// Save rejects a changed phone with fewer ASCII digits than this, but a phone with zero digits
    /// is cleared rather than rejected.
    /// </summary>
    private const int MinPhoneDigits = 10;

    /// <summary>
    /// Set by the Shell query attribute; each assignment runs OnCurrentMemberChanged.
    /// </summary>
    [ObservableProperty]
    private Member _currentMember;

    /// <summary>
    /// Parents for a youth, children for an adult
    /// </summary>
    public ObservableCollection<Member> FamilyMembers { get; } = new();

    [ObservableProperty]
    private string _familyMembersType;

    [ObservableProperty]
    private string _selectedGender;

    [ObservableProperty]
    private string _selectedGrade;

    [ObservableProperty]
    private DateTime _lastUpdateTime;

    /// <summary>
    /// Computed once in the constructor; Delete does nothing unless it is true.
    /// </summary>
    [ObservableProperty]
    private bool _isCM;

    /// <summary>
    /// AddFamily, DeleteFamily and Save do nothing unless this is true; it is also copied onto each
    /// family row's delete button flag when the row is added to the list.
    /// </summary>
    [ObservableProperty]
    private bool _canEdit;

    // as on file when the page opened: what a save changes is passed on
    public bool OrigMemChatmaster { get; set; }
    public bool OrigMemReadOnly { get; set; }
    public bool OrigMemOnModeration { get; set; }
    public bool OrigCopyInParents { get; set; }

    /// <summary>
    /// What the phone entry showed when the page opened: on file, nothing, or that parents must provide it
    /// </summary>
    public string OriginalPhoneNumber { get; set; }

    // the phone number on file; the entry shows "On file" in its place
    private string _phoneOnFile;

    private readonly JalsaLorService _jalsaLorService;
    private readonly Info _info;

    /// <summary>
    /// Takes info as a parameter and keeps it in _info, because Info.NewMember, NewYouthParent and
    /// NewGroup are static and are handed this instance.
    /// </summary>
    public MemberViewModel(JalsaLorService jalsaLorService, Info info)
    {
        Title = AppResources.Member;
        _jalsaLorService = jalsaLorService;
        _info = info;
        IsCM = Shared.IsChatMaster(info);
    }

    /// <summary>
    /// Mutates the Member object it receives: the real phone value is kept in _phoneOnFile and
    /// MemPhoneEncrypted is replaced by the OnFile text for display. Save puts the kept value back
    /// when the entry is left unchanged. The family list is cleared first so the previous member's
    /// rows never show while GetFamily reloads.
    /// </summary>
    partial void OnCurrentMemberChanged(Member value)
    {
        FamilyMembers.Clear();
        _phoneOnFile = value?.MemPhoneEncrypted;
        if (value == null)
        {
            return;
        }
        // An empty or whitespace-only phone is treated as none and is left as it is, so the entry
        // shows it unchanged.
        if (!string.IsNullOrWhiteSpace(_phoneOnFile))
        {
            value.MemPhoneEncrypted = AppResources.OnFile;
        }
        // MemId 0 marks a member not yet inserted; every later step uses the same test to decide
        // whether to write links now or on save.
        Title = value.MemId == 0 ? AppResources.NewMember : value.PageTitleDisplayName;
        FamilyMembersType = value.MemAdult ? AppResources.Children : AppResources.Parents;
    }

    /// <summary>
    /// Read the family: the parents of a youth, the children of an adult
    /// </summary>
    [RelayCommand]
    public async Task GetFamily()
    {
        // IsRefreshing is reset even on this early return, so a pull-to-refresh indicator does not
        // stay on.
        if (IsBusy || CurrentMember == null)
        {
            IsRefreshing = false;
            return;
        }
        try
        {
            IsBusy = true;
            FamilyMembersType = CurrentMember.MemAdult ? AppResources.Children : AppResources.Parents;
            // A new member has no links on the server; returning here keeps the rows AddFamily
            // added locally, and the finally block still clears IsBusy.
            if (CurrentMember.MemId == 0)
            {
                // a new member's links wait for the save
                return;
            }

            List<Member> family;
            // For an adult, the YouthParent rows naming this member as parent give the children's
            // ids, and the FamilyMembers join is filtered to them. Example: rows with YouMemId 12
            // and 15 and a join returning 12, 15 and 20 leave 12 and 15 on the list.
            if (CurrentMember.MemAdult)
            {
                YouthParent youthParent = await Info.NewYouthParent(_info);
                youthParent.YouParentMemId = CurrentMember.MemId;
                await youthParent.Query("YouParentMemId");
                if (!string.IsNullOrEmpty(youthParent.ErrorMessage))
                {
                    await Shell.Current.DisplayAlert(AppResources.FetchError, youthParent.ErrorMessage, AppResources.OK);
                    return;
                }
                HashSet<int> children = youthParent.QueryList.Cast<YouthParent>().Select(y => y.YouMemId).ToHashSet();
                family = await _jalsaLorService.GetFamilyMembers(Constants.QueryJoins.FamilyMembers, CurrentMember.MemId);
                family = family?.Where(m => children.Contains(m.MemId)).ToList();
            }
            else
            {
                family = await _jalsaLorService.GetFamilyMembers(Constants.QueryJoins.Parents, CurrentMember.MemId);
            }
            // A null result leaves the current list as it was.
            if (family == null)
            {
                return;
            }

            FamilyMembers.Clear();
            foreach (Member member in family.OrderBy(m => m.MemFirst).ThenBy(m => m.MemLast))
            {
                member.ShowDeleteOnMemberPage = CanEdit;
                FamilyMembers.Add(member);
            }
        }
        catch (Exception exception)
        {
            _jalsaLorService.LogToServer(exception.Message, "GetFamily");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Link a parent to a youth or a child to an adult, picked from the unit's names
    /// </summary>
    [RelayCommand]
    private async Task AddFamily()
    {
        if (IsBusy || !CanEdit || CurrentMember == null)
        {
            return;
        }
        try
        {
            // A youth is linked to adults and an adult to youths, so the unit's adults are
            // requested when the current member is a youth.
            bool adults = !CurrentMember.MemAdult;
            Dictionary<int, MemName> shortList = new Dictionary<int, MemName>();
            foreach (KeyValuePair<int, MemName> item in (await _jalsaLorService.GetUnitNames(adults))
                         .OrderBy(i => i.Value.MemFirst).ThenBy(i => i.Value.MemLast))
            {
                // The member itself and anyone already listed are left out, so the same link
                // cannot be picked twice from this list.
                if (item.Key != CurrentMember.MemId && !FamilyMembers.Any(m => m.MemId == item.Key))
                {
                    shortList.Add(item.Key, item.Value);
                }
            }
            if (shortList.Count == 0)
            {
                return;
            }

            var result = await Shell.Current.CurrentPage.ShowPopupAsync(new PopupSelectMember(shortList));
            // Only an int key present in shortList is accepted; a cancelled popup or any other
            // result ends without a change.
            if (result is not int memId || !shortList.TryGetValue(memId, out MemName name))
            {
                return;
            }

            IsBusy = true;
            // For a saved member the row is written now and the parent may join the youth's
            // groups; for a new member only the list changes, and Save inserts the row.
            if (CurrentMember.MemId > 0)
            {
                YouthParent youthParent = await NewLink(memId, CurrentMember.MemId);
                if (!await youthParent.Insert())
                {
                    _jalsaLorService.LogToServer("Add family: " + youthParent.YouMemId + "-" + youthParent.YouParentMemId + " " + youthParent.ErrorMessage, "AddFamily");
                    await Shell.Current.DisplayAlert(AppResources.ApplicationError, youthParent.ErrorMessage, AppResources.OK);
                    return;
                }
                await CopyInNewParent(youthParent);
            }

            // The list row is built from the picked MemName rather than fetched, so only the name,
            // title and adult fields are filled.
            Member member = await Info.NewMember(_info);
            member.MemId = name.MemId;
            member.MemFirst = name.MemFirst;
            member.MemLast = name.MemLast;
            member.MemTitle = name.MemTitle;
            member.MemAdult = name.MemAdult;
            member.ShowDeleteOnMemberPage = CanEdit;
            InsertByName(FamilyMembers, member);
        }
        catch (Exception exception)
        {
            _jalsaLorService.LogToServer(exception.Message, "AddFamily");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Remove the family link (the YouthParent row) to a parent or child of the list
    /// </summary>
    public async Task DeleteFamily(int memId)
    {
        if (IsBusy || !CanEdit || CurrentMember == null)
        {
            return;
        }
        try
        {
            // Only members on the list can be removed; an id not listed does nothing.
            Member member = FamilyMembers.FirstOrDefault(m => m.MemId == memId);
            if (member == null)
            {
                return;
            }
            IsBusy = true;
            // For a new member only the local list changes, which drops the row that Save would
            // have inserted.
            if (CurrentMember.MemId > 0)
            {
                YouthParent youthParent = await NewLink(memId, CurrentMember.MemId);
                if (!await youthParent.Delete())
                {
                    _jalsaLorService.LogToServer("Remove family: " + youthParent.YouMemId + "-" + youthParent.YouParentMemId + " " + youthParent.ErrorMessage, "DeleteFamily");
                    await Shell.Current.DisplayAlert(AppResources.ApplicationError, youthParent.ErrorMessage, AppResources.OK);
                    return;
                }
            }
            FamilyMembers.Remove(member);
        }
        catch (Exception exception)
        {
            _jalsaLorService.LogToServer(exception.Message, "DeleteFamily");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The link between the member and a family member: the youth and the parent
    /// </summary>
    private async Task<YouthParent> NewLink(int familyMemId, int memId)
    {
        // The adult side is always the parent. Example: an adult 7 adding child 12 gives YouMemId
        // 12 and YouParentMemId 7, and a youth 12 adding parent 7 gives the same row.
        YouthParent youthParent = await Info.NewYouthParent(_info);
        youthParent.YouMemId = CurrentMember.MemAdult ? familyMemId : memId;
        youthParent.YouParentMemId = CurrentMember.MemAdult ? memId : familyMemId;
        return youthParent;
    }

    /// <summary>
    /// Insert a new member or update the member, then the links of a new member, then tell whom it concerns
    /// </summary>
    [RelayCommand]
    private async Task Save()
    {
        if (IsBusy || !CanEdit || CurrentMember == null)
        {
            return;
        }
        // Kept before anything is changed because MemPhoneEncrypted is overwritten below; the
        // save-failure path and the catch put this entry text back.
        string shownPhone = CurrentMember.MemPhoneEncrypted;
        try
        {
            IsBusy = true;
            CurrentMember.MemFirst = CurrentMember.MemFirst?.Trim();
            CurrentMember.MemLast = CurrentMember.MemLast?.Trim();
            if (string.IsNullOrEmpty(CurrentMember.MemFirst) || string.IsNullOrEmpty(CurrentMember.MemLast))
            {
                await Shell.Current.DisplayAlert(AppResources.MemberError, AppResources.FirstAndLastNameRequired, AppResources.OK);
                return;
            }

            // the phone: unchanged it stays as on file, changed it is kept with its hash, cleared it goes
            if ((shownPhone ?? string.Empty) == (OriginalPhoneNumber ?? string.Empty))
            {
                // Unchanged entry text (null and empty count as equal) restores the stored value
                // from _phoneOnFile and sets the index to null, unlike the empty string used below
                // for a cleared phone.
                CurrentMember.MemPhoneEncrypted = _phoneOnFile;
                CurrentMember.MemPhoneIndex = null;
            }
            else
            {
                // Only ASCII digits count: "(555) 555-0123" gives 10 digits and is kept, while
                // "555-0123" gives 7 and is rejected. The trimmed entry text is stored, but the
                // hash is taken over the digits alone.
                string digits = new string((shownPhone ?? string.Empty).Where(char.IsAsciiDigit).ToArray());
                if (digits.Length == 0)
                {
                    CurrentMember.MemPhoneEncrypted = string.Empty;
                    CurrentMember.MemPhoneIndex = string.Empty;
                }
                else if (digits.Length < MinPhoneDigits)
                {
                    await Shell.Current.DisplayAlert(AppResources.MemberError, AppResources.PhoneNumberTooShort, AppResources.OK);
                    return;
                }
                else
                {
                    CurrentMember.MemPhoneEncrypted = shownPhone.Trim();
                    CurrentMember.MemPhoneIndex = Shared.ComputePhoneHash(digits);
                }
            }

            // Picker text that matches no gender gives null, and a grade that does not parse as a
            // short gives 0.
            CurrentMember.MemGenderValue = GenderValue(SelectedGender);
            CurrentMember.MemGrade = short.TryParse(SelectedGrade, out short grade) ? grade : (short)0;
            // A member with no unit gets the signed-in member's unit.
            if (CurrentMember.MemUniId == 0)
            {
                CurrentMember.MemUniId = _info.MyMemberData.MyUnit.UniId;
            }

            bool newMember = CurrentMember.MemId == 0;
            // The link loop below reads CurrentMember.MemId after Insert to build each YouthParent
            // row.
            bool saved = newMember ? await CurrentMember.Insert() : await CurrentMember.Update();
            if (!saved)
            {
                _jalsaLorService.LogToServer("Save member " + CurrentMember.MemId + ": " + CurrentMember.ErrorMessage, "Save");
                await Shell.Current.DisplayAlert(AppResources.MemberError, CurrentMember.ErrorMessage, AppResources.OK);
                CurrentMember.MemPhoneEncrypted = shownPhone;
                return;
            }

            if (newMember)
            {
                // A failing link is reported and the loop goes on; the member stays saved and the
                // page still closes.
                foreach (Member familyMember in FamilyMembers)
                {
                    YouthParent youthParent = await NewLink(familyMember.MemId, CurrentMember.MemId);
                    if (!await youthParent.Insert())
                    {
                        _jalsaLorService.LogToServer("Add family: " + youthParent.YouMemId + "-" + youthParent.YouParentMemId + " " + youthParent.ErrorMessage, "Save");
                        await Shell.Current.DisplayAlert(AppResources.ApplicationError, youthParent.ErrorMessage, AppResources.OK);
                    }
                }
            }
            else
            {
                // Flag changes are passed on only for an existing member, since a new one has no
                // original flags to compare.
                await PassOnChanges();
            }

            // every member's name cache
            _info.MyMemberData.MemNameCacheCreated = DateTime.UtcNow.AddDays(-2);
            await _info.SignalrSendTransient("N", string.Empty, 0);

            await Shell.Current.GoToAsync("..", true);
        }
        catch (Exception exception)
        {
            // The entry text is restored here too, because the exception may come after
            // MemPhoneEncrypted was overwritten.
            CurrentMember.MemPhoneEncrypted = shownPhone;
            _jalsaLorService.LogToServer(exception.Message, "Save");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The gender picker's item: empty, female, male or other
    /// </summary>
    private static Member.Gender? GenderValue(string gender)
    {
        // Compares with the localized resource strings, so the picker items must be the same
        // AppResources values.
        if (gender == AppResources.Female)
        {
            return Member.Gender.Female;
        }
        if (gender == AppResources.Male)
        {
            return Member.Gender.Male;
        }
        if (gender == AppResources.Other)
        {
            return Member.Gender.Other;
        }
        return null;
    }

    /// <summary>
    /// A changed chat master, read-only or moderation flag reaches the member at once; a youth whose parents are now
    /// to be copied in brings them into the youth's groups
    /// </summary>
    private async Task PassOnChanges()
    {
        // One "S" message covers a change to any of the three flags; a read-only change also sends
        // "G". Example: flipping only read-only sends both.
        if (CurrentMember.MemChatmaster != OrigMemChatmaster || CurrentMember.MemOnModeration != OrigMemOnModeration
            || CurrentMember.MemReadOnly != OrigMemReadOnly)
        {
            await _info.SignalrSendTransient("S", string.Empty, CurrentMember.MemId);
        }
        if (CurrentMember.MemReadOnly != OrigMemReadOnly)
        {
            await _info.SignalrSendTransient("G", string.Empty, CurrentMember.MemId);
        }
        // Acts only when a youth's copy-in flag goes from off to on, and copies the whole set of
        // parents (parentMemId 0); turning it off does nothing here.
        if (!CurrentMember.MemAdult && CurrentMember.MemCopyInParents && !OrigCopyInParents)
        {
            await CopyInParents(CurrentMember.MemId);
        }
    }

    /// <summary>
    /// A parent newly linked to a youth whose parents are copied in joins the youth's groups
    /// </summary>
    private async Task CopyInNewParent(YouthParent youthParent)
    {
        // On a youth's page the flag as on file (OrigCopyInParents) decides, not an unsaved
        // checkbox value.
        if (!CurrentMember.MemAdult)
        {
            // the youth as on file
            if (OrigCopyInParents)
            {
                await CopyInParents(youthParent.YouMemId, youthParent.YouParentMemId);
            }
            return;
        }
        Member youth = await Info.NewMember(_info);
        youth.MemId = youthParent.YouMemId;
        // On an adult's page the youth is fetched to read its flag; a failed fetch skips the copy
        // without a message.
        if (await youth.Fetch() && youth.MemCopyInParents)
        {
            await CopyInParents(youthParent.YouMemId, youthParent.YouParentMemId);
        }
    }

    /// <summary>
    /// Copy the youth's parents (or one of them) into each group of the youth
    /// </summary>
    private async Task CopyInParents(int youthMemId, int parentMemId = 0)
    {
        Group group = await Info.NewGroup(_info);
        // The join lists the youth's groups; the first error from the service stops the remaining
        // groups.
        if (!await group.Join(Constants.QueryJoins.GroupByMemId, youthMemId, null, null, null))
        {
            await Shell.Current.DisplayAlert(AppResources.FetchError, group.ErrorMessage, AppResources.OK);
            return;
        }
        foreach (Group youthGroup in group.QueryList)
        {
            string error = await _jalsaLorService.CopyInParents(youthGroup.GroId, youthMemId, parentMemId);
            if (!string.IsNullOrEmpty(error))
            {
                await Shell.Current.DisplayAlert(AppResources.ApplicationError, error, AppResources.OK);
                return;
            }
        }
    }

    /// <summary>
    /// Chat master: delete the member after asking
    /// </summary>
    [RelayCommand]
    private async Task Delete()
    {
        // Only a chat master can delete, and only a member already saved; the user is asked first.
        if (IsBusy || !IsCM || CurrentMember == null || CurrentMember.MemId == 0)
        {
            return;
        }
        try
        {
            if (!await Shell.Current.DisplayAlert(AppResources.Delete + " " + CurrentMember.PageTitleDisplayName,
                    AppResources.DeleteMemberQuestion, AppResources.Yes, AppResources.No))
            {
                return;
            }
            IsBusy = true;
            if (!await CurrentMember.Delete())
            {
                _jalsaLorService.LogToServer("Delete member " + CurrentMember.MemId + ": " + CurrentMember.ErrorMessage, "Delete");
                await Shell.Current.DisplayAlert(AppResources.MemberError, CurrentMember.ErrorMessage, AppResources.OK);
                return;
            }
            // Moves the name cache date back and sends "N" as Save does, plus "G" for the deleted
            // member's id.
            _info.MyMemberData.MemNameCacheCreated = DateTime.UtcNow.AddDays(-2);
            await _info.SignalrSendTransient("N", string.Empty, 0);
            await _info.SignalrSendTransient("G", string.Empty, CurrentMember.MemId);

            await Shell.Current.GoToAsync("..", true);
        }
        catch (Exception exception)
        {
            _jalsaLorService.LogToServer(exception.Message, "Delete");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Who last updated the member
    /// </summary>
    [RelayCommand]
    private async Task ShowLastUpdateUser(int memId)
    {
        // The member id comes from the command parameter, not from CurrentMember, so any id bound
        // in the view can be shown.
        await DisplayLastUpdateUser(_jalsaLorService, memId);
    }
}
