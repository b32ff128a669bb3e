using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.View;
using JalsaLor.Models;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// One event of the calendar (EventPage): RSVP yes, maybe or no, bringing a need, covering a shift, for oneself
/// or for a family member; who is going, bringing and covering; delete and edit for chat masters.
/// The calendar passes the event with its needs, shifts, the member's RSVP and the family to RSVP for.
/// </summary>
[QueryProperty(nameof(UnitEvent), nameof(UnitEvent))]
[QueryProperty(nameof(UnitEventNeed), nameof(UnitEventNeed))]
[QueryProperty(nameof(UnitEventShift), nameof(UnitEventShift))]
[QueryProperty(nameof(UnitEventParticipant), nameof(UnitEventParticipant))]
[QueryProperty(nameof(MemName), nameof(MemName))]
public partial class UnitEventViewModel : BaseViewModel
{
    [ObservableProperty]
    private UnitEvent _unitEvent;

    [ObservableProperty]
    private ObservableCollection<UnitEventNeed> _unitEventNeed;
    [ObservableProperty]
    private ObservableCollection<UnitEventShift> _unitEventShift;

    /// <summary>
    /// The RSVP of the member RSVPed for (RsvpMemId); null or a new one (UepEveId 0) when none is on file
    /// </summary>
    [ObservableProperty]
    private UnitEventParticipant _unitEventParticipant;

    /// <summary>
    /// The member and family members one may RSVP for (empty for youth and for members without family)
    /// </summary>
    [ObservableProperty]
    private List<MemName> _memName = new();

    /// <summary>
    /// The one chosen in the RSVP-for picker
    /// </summary>
    [ObservableProperty]
    private MemName _rsvpMemName;

    [ObservableProperty]
    private DateTime _lastUpdateTime;

    [ObservableProperty]
    private DateTime? _cutoffDateTime;

    [ObservableProperty]
    private DateTime? _reminderDateTime1;
    [ObservableProperty]
    private DateTime? _reminderDateTime2;
    [ObservableProperty]
    private DateTime? _reminderDateTime3;

    [ObservableProperty]
    private bool _isCM;

    /// <summary>
    /// The member whose RSVP, need and shift the pickers show and set
    /// </summary>
    public int RsvpMemId { get; set; }

    /// <summary>
    /// True while the page switches the pickers to another member: their changes are not choices then
    /// </summary>
    public bool InRsvpChange { get; set; }

    public Info MyInfo { get; }

    public JalsaLorService jalsaLorService { get; }

    public UnitEventViewModel(JalsaLorService jalsaLorService, Info info)
    {
        this.jalsaLorService = jalsaLorService;
        this.MyInfo = info;
    }

    [RelayCommand]
    private void Appearing()
    {
        Title = UnitEvent?.EveTitle;
    }

    /// <summary>
    /// Past the signup cutoff or the end of the event nothing changes any more
    /// </summary>
    internal bool IsLocked()
    {
        // A null event counts as locked. The cutoff is compared with UtcNow because SaveEventEdit
        // stores it in UTC, while the end is kept in local time and compared with Now. A past
        // cutoff locks the event even before it starts.
        return UnitEvent == null
               || (UnitEvent.EveCutoffDateTime != null && UnitEvent.EveCutoffDateTime < DateTime.UtcNow)
               || UnitEvent.EveEndDateTime < DateTime.Now;
    }

    private async Task<bool> RefuseIfLocked()
    {
        if (!IsLocked())
        {
            return false;
        }
        await Shell.Current.DisplayAlert(AppResources.EventError, AppResources.PastDeadline, AppResources.OK);
        return true;
    }

    /// <summary>
    /// Going: yes, maybe or no, saved as the UnitEventParticipant of the member RSVPed for
    /// </summary>
    /// <param name="picker">The going picker (the page passes the picker itself)</param>
    [RelayCommand]
    private async Task GoingPickerSelectedItemChanged(object picker)
    {
        if (InRsvpChange || UnitEvent == null)
        {
            return;
        }

        // The page may pass the Picker or its selected string. Anything else, or no selection,
        // gives null and returns below.
        string selected = picker is Picker goingPicker ? goingPicker.SelectedItem as string : picker as string;
        UnitEventParticipant.RsvpStatus status;
        // Matched against the translated texts, the same ones RsvpText shows.
        if (selected == AppResources.Yes)
        {
            status = UnitEventParticipant.RsvpStatus.Yes;
        }
        else if (selected == AppResources.Maybe)
        {
            status = UnitEventParticipant.RsvpStatus.Maybe;
        }
        else if (selected == AppResources.No)
        {
            status = UnitEventParticipant.RsvpStatus.No;
        }
        else
        {
            return;     // nothing chosen
        }

        // The RSVP passed in counts only if it is for this event and for the member now picked.
        // Otherwise a new one is inserted, so switching members never overwrites another member's
        // RSVP.
        bool onFile = UnitEventParticipant != null && UnitEventParticipant.UepEveId == UnitEvent.EveId &&
                      UnitEventParticipant.UepMemId == RsvpMemId;
        if (onFile && UnitEventParticipant.UepRsvpStatusValue == status)
        {
            return;     // the page showing what is on file
        }

        // The lock is checked only after the no-change return, so a locked event showing its RSVP
        // on file raises no alert.
        if (await RefuseIfLocked())
        {
            return;
        }

        try
        {
            IsBusy = true;
            UnitEventParticipant participant = UnitEventParticipant;
            if (!onFile)
            {
                participant = await Info.NewUnitEventParticipant(MyInfo);
                participant.UepEveId = UnitEvent.EveId;
                participant.UepMemId = RsvpMemId;
            }
            participant.UepRsvpStatusValue = status;

            bool saved = onFile ? await participant.Update() : await participant.Insert();
            if (!saved)
            {
                await Shell.Current.DisplayAlert(AppResources.EventError, participant.ErrorMessage, AppResources.OK);
                return;
            }
            // Kept only once saved, so the next choice updates this row instead of inserting a
            // second one.
            UnitEventParticipant = participant;
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "GoingPickerSelectedItemChanged");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Bringing: the need chosen gets the member RSVPed for (UenMemId), the need chosen before is freed;
    /// the blank entry only frees it
    /// </summary>
    [RelayCommand]
    private async Task BringingPickerSelectedItemChanged(string title)
    {
        await SignUp(UnitEventNeed, title, need => need.UenTitle, need => need.UenMemId, (need, memId) => need.UenMemId = memId,
            AppResources.Bringing, "BringingPickerSelectedItemChanged");
    }

    /// <summary>
    /// Covering: the shift chosen gets the member RSVPed for (UesMemId), the shift chosen before is freed;
    /// the blank entry only frees it
    /// </summary>
    [RelayCommand]
    private async Task CoveringPickerSelectedItemChanged(string title)
    {
        await SignUp(UnitEventShift, title, shift => shift.UesTitle, shift => shift.UesMemId, (shift, memId) => shift.UesMemId = memId,
            AppResources.Covering, "CoveringPickerSelectedItemChanged");
    }

    /// <summary>
    /// Bringing or covering: the need or shift chosen gets the member RSVPed for, the one chosen before is freed;
    /// the blank entry only frees it
    /// </summary>
    /// <param name="items">The event's needs or shifts</param>
    /// <param name="title">The picker's entry</param>
    /// <param name="itemTitle">A need's or shift's title</param>
    /// <param name="itemMemId">The member bringing or covering it, 0 for no one</param>
    /// <param name="setItemMemId">Sets the member bringing or covering it</param>
    /// <param name="signedUpTitle">The alert's title when someone else signed up for it: Bringing or Covering</param>
    /// <param name="caller">The command, for the log</param>
    private async Task SignUp<T>(ObservableCollection<T> items, string title, Func<T, string> itemTitle, Func<T, int> itemMemId,
        Action<T, int> setItemMemId, string signedUpTitle, string caller) where T : BaseModel
    {
        if (InRsvpChange || title == null || UnitEvent == null || items == null)
        {
            return;
        }

        // Chosen is the member's own item with that title, or else a free one with it. Repeated
        // titles, such as two "Chairs" needs, are therefore taken one at a time. When all of them
        // are held by others, nothing happens.
        T earlier = items.FirstOrDefault(i => itemMemId(i) == RsvpMemId);
        T chosen = null;
        if (!string.IsNullOrWhiteSpace(title))
        {
            chosen = items.FirstOrDefault(i => itemTitle(i) == title && itemMemId(i) == RsvpMemId)
                     ?? items.FirstOrDefault(i => itemTitle(i) == title && itemMemId(i) == 0);
            if (chosen == null)
            {
                return;
            }
        }
        // A blank entry while holding nothing gives null on both sides and returns too.
        if (chosen == earlier)
        {
            return;     // the page showing what is on file
        }

        if (await RefuseIfLocked())
        {
            return;
        }

        try
        {
            IsBusy = true;
            // The new item is claimed before the earlier one is freed, so a failed claim leaves
            // the member on the earlier one.
            if (chosen != null)
            {
                // someone else may have signed up for it since the page opened
                if (!await chosen.Fetch())
                {
                    await Shell.Current.DisplayAlert(AppResources.FetchError, chosen.ErrorMessage, AppResources.OK);
                    return;
                }
                // The refreshed row decides: held by another member means the claim is refused.
                if (itemMemId(chosen) != 0 && itemMemId(chosen) != RsvpMemId)
                {
                    await Shell.Current.DisplayAlert(signedUpTitle, AppResources.SomeoneElseSignedUp, AppResources.OK);
                    return;
                }
                setItemMemId(chosen, RsvpMemId);
                if (!await chosen.Update())
                {
                    // Reset locally so the item does not show a claim the server refused.
                    setItemMemId(chosen, 0);
                    await Shell.Current.DisplayAlert(AppResources.EventError, chosen.ErrorMessage, AppResources.OK);
                    return;
                }
            }

            if (earlier != null)
            {
                // A failure here is only reported; the new claim stays.
                setItemMemId(earlier, 0);
                if (!await earlier.Update())
                {
                    await Shell.Current.DisplayAlert(AppResources.EventError, earlier.ErrorMessage, AppResources.OK);
                }
            }
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, caller);
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Who is going: member and RSVP, yes first
    /// </summary>
    [RelayCommand]
    private async Task ShowRsvp(UnitEvent unitEvent)
    {
        await ShowEventTable(unitEvent, new List<string> { AppResources.Member, AppResources.Going },
            async () => (await jalsaLorService.GetUnitEventParticipants(unitEvent.EveId))?.OrderBy(p => p.UepRsvpStatus).ToList(),
            async participant => new List<string>
            {
                await jalsaLorService.GetMemberName(participant.UepMemId),
                RsvpText(participant.UepRsvpStatusValue)
            },
            "ShowRsvp");
    }

    private static string RsvpText(UnitEventParticipant.RsvpStatus status)
    {
        switch (status)
        {
            case UnitEventParticipant.RsvpStatus.Yes:
                return AppResources.Yes;
            case UnitEventParticipant.RsvpStatus.Maybe:
                return AppResources.Maybe;
            case UnitEventParticipant.RsvpStatus.No:
                return AppResources.No;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Who is bringing: each need and the member bringing it
    /// </summary>
    [RelayCommand]
    private async Task ShowBring(UnitEvent unitEvent)
    {
        await ShowEventTable(unitEvent, new List<string> { AppResources.Bringing, AppResources.Member },
            () => jalsaLorService.GetUnitEventNeeds(unitEvent.EveId),
            need => SignUpRow(need.UenTitle, need.UenMemId),
            "ShowBring");
    }

    /// <summary>
    /// Who is covering: each shift and the member covering it
    /// </summary>
    [RelayCommand]
    private async Task ShowCovering(UnitEvent unitEvent)
    {
        await ShowEventTable(unitEvent, new List<string> { AppResources.Covering, AppResources.Member },
            () => jalsaLorService.GetUnitEventShifts(unitEvent.EveId),
            shift => SignUpRow(shift.UesTitle, shift.UesMemId),
            "ShowCovering");
    }

    /// <summary>
    /// A need or shift and the member bringing or covering it, blank for no one
    /// </summary>
    private async Task<List<string>> SignUpRow(string title, int memId)
    {
        // A memId of 0 or less shows blank, without a name lookup.
        return new List<string>
        {
            title,
            memId > 0 ? await jalsaLorService.GetMemberName(memId) : string.Empty
        };
    }

    /// <summary>
    /// A table of the event in a popup: its title, the column heads, then a row for each of the items read
    /// </summary>
    /// <param name="unitEvent">The event</param>
    /// <param name="heads">The column heads</param>
    /// <param name="read">Reads the items; null where they could not be read</param>
    /// <param name="row">An item's row</param>
    /// <param name="caller">The command, for the log</param>
    private async Task ShowEventTable<T>(UnitEvent unitEvent, List<string> heads, Func<Task<List<T>>> read,
        Func<T, Task<List<string>>> row, string caller)
    {
        if (unitEvent == null)
        {
            return;
        }
        try
        {
            IsBusy = true;
            // Row 0 is the event title, row 1 the heads, then one row per item. When read gives
            // null, no popup is shown.
            List<List<string>> table = new List<List<string>>
            {
                new List<string> { unitEvent.EveTitle },
                heads
            };
            List<T> items = await read();
            if (items == null)
            {
                return;
            }
            foreach (T item in items)
            {
                // Each row awaits its own name lookup, one after another.
                table.Add(await row(item));
            }
            await Shell.Current.CurrentPage.ShowPopupAsync(new PopupPage(table));
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, caller);
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Who updated the event last
    /// </summary>
    [RelayCommand]
    private async Task ShowLastUpdateUser(int memId)
    {
        await DisplayLastUpdateUser(jalsaLorService, memId);
    }

    /// <summary>
    /// A chat master deletes the event, once asked to confirm; the calendar then reloads
    /// </summary>
    [RelayCommand]
    private async Task DeleteEvent()
    {
        // The IsBusy check keeps a second delete from starting while one runs. The confirmation
        // comes first, so declining it changes nothing.
        if (!IsCM || UnitEvent == null || IsBusy)
        {
            return;
        }
        try
        {
            if (!await Shell.Current.DisplayAlert(AppResources.Delete, AppResources.DeleteThisEvent, AppResources.Yes, AppResources.No))
            {
                return;
            }
            IsBusy = true;
            if (!await UnitEvent.Delete())
            {
                await Shell.Current.DisplayAlert(AppResources.EventError, UnitEvent.ErrorMessage, AppResources.OK);
                return;
            }

            MyInfo.MyMemberData.EditedEvent = -1;   // the calendar reloads without reopening an event
            await Shell.Current.Navigation.PopAsync(true);
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "DeleteEvent");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// A chat master edits the event (EventEdit); its Save and Cancel come back to the calendar
    /// </summary>
    [RelayCommand]
    private async Task EditEvent()
    {
        if (!IsCM || UnitEvent == null)
        {
            return;
        }
        try
        {
            // Null collections are sent as empty ones, so EventEdit always receives all three.
            await Shell.Current.GoToAsync(nameof(EventEdit), true, new Dictionary<string, object>
            {
                { "UnitEvent", UnitEvent },
                { "UnitEventNeed", UnitEventNeed ?? new ObservableCollection<UnitEventNeed>() },
                { "UnitEventShift", UnitEventShift ?? new ObservableCollection<UnitEventShift>() }
            });
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "EditEvent");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
    }
}
