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
    private bool IsLocked()
    {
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

        string selected = picker is Picker goingPicker ? goingPicker.SelectedItem as string : picker as string;
        UnitEventParticipant.RsvpStatus status;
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

        bool onFile = UnitEventParticipant != null && UnitEventParticipant.UepEveId == UnitEvent.EveId &&
                      UnitEventParticipant.UepMemId == RsvpMemId;
        if (onFile && UnitEventParticipant.UepRsvpStatusValue == status)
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
        if (InRsvpChange || title == null || UnitEvent == null || UnitEventNeed == null)
        {
            return;
        }

        UnitEventNeed earlier = UnitEventNeed.FirstOrDefault(n => n.UenMemId == RsvpMemId);
        UnitEventNeed chosen = null;
        if (!string.IsNullOrWhiteSpace(title))
        {
            chosen = UnitEventNeed.FirstOrDefault(n => n.UenTitle == title && n.UenMemId == RsvpMemId)
                     ?? UnitEventNeed.FirstOrDefault(n => n.UenTitle == title && n.UenMemId == 0);
            if (chosen == null)
            {
                return;
            }
        }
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
            if (chosen != null)
            {
                // someone else may have signed up for it since the page opened
                if (!await chosen.Fetch())
                {
                    await Shell.Current.DisplayAlert(AppResources.FetchError, chosen.ErrorMessage, AppResources.OK);
                    return;
                }
                if (chosen.UenMemId != 0 && chosen.UenMemId != RsvpMemId)
                {
                    await Shell.Current.DisplayAlert(AppResources.Bringing, AppResources.SomeoneElseSignedUp, AppResources.OK);
                    return;
                }
                chosen.UenMemId = RsvpMemId;
                if (!await chosen.Update())
                {
                    chosen.UenMemId = 0;
                    await Shell.Current.DisplayAlert(AppResources.EventError, chosen.ErrorMessage, AppResources.OK);
                    return;
                }
            }

            if (earlier != null)
            {
                earlier.UenMemId = 0;
                if (!await earlier.Update())
                {
                    await Shell.Current.DisplayAlert(AppResources.EventError, earlier.ErrorMessage, AppResources.OK);
                }
            }
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "BringingPickerSelectedItemChanged");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Covering: the shift chosen gets the member RSVPed for (UesMemId), the shift chosen before is freed;
    /// the blank entry only frees it
    /// </summary>
    [RelayCommand]
    private async Task CoveringPickerSelectedItemChanged(string title)
    {
        if (InRsvpChange || title == null || UnitEvent == null || UnitEventShift == null)
        {
            return;
        }

        UnitEventShift earlier = UnitEventShift.FirstOrDefault(s => s.UesMemId == RsvpMemId);
        UnitEventShift chosen = null;
        if (!string.IsNullOrWhiteSpace(title))
        {
            chosen = UnitEventShift.FirstOrDefault(s => s.UesTitle == title && s.UesMemId == RsvpMemId)
                     ?? UnitEventShift.FirstOrDefault(s => s.UesTitle == title && s.UesMemId == 0);
            if (chosen == null)
            {
                return;
            }
        }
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
            if (chosen != null)
            {
                // someone else may have signed up for it since the page opened
                if (!await chosen.Fetch())
                {
                    await Shell.Current.DisplayAlert(AppResources.FetchError, chosen.ErrorMessage, AppResources.OK);
                    return;
                }
                if (chosen.UesMemId != 0 && chosen.UesMemId != RsvpMemId)
                {
                    await Shell.Current.DisplayAlert(AppResources.Covering, AppResources.SomeoneElseSignedUp, AppResources.OK);
                    return;
                }
                chosen.UesMemId = RsvpMemId;
                if (!await chosen.Update())
                {
                    chosen.UesMemId = 0;
                    await Shell.Current.DisplayAlert(AppResources.EventError, chosen.ErrorMessage, AppResources.OK);
                    return;
                }
            }

            if (earlier != null)
            {
                earlier.UesMemId = 0;
                if (!await earlier.Update())
                {
                    await Shell.Current.DisplayAlert(AppResources.EventError, earlier.ErrorMessage, AppResources.OK);
                }
            }
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "CoveringPickerSelectedItemChanged");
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
        if (unitEvent == null)
        {
            return;
        }
        try
        {
            IsBusy = true;
            List<List<string>> table = new List<List<string>>
            {
                new List<string> { unitEvent.EveTitle },
                new List<string> { AppResources.Member, AppResources.Going }
            };
            List<UnitEventParticipant> participants = await jalsaLorService.GetUnitEventParticipants(unitEvent.EveId);
            if (participants == null)
            {
                return;
            }
            foreach (UnitEventParticipant participant in participants.OrderBy(p => p.UepRsvpStatus))
            {
                table.Add(new List<string>
                {
                    await jalsaLorService.GetMemberName(participant.UepMemId),
                    RsvpText(participant.UepRsvpStatusValue)
                });
            }
            await Shell.Current.CurrentPage.ShowPopupAsync(new PopupPage(table));
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "ShowRsvp");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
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
        if (unitEvent == null)
        {
            return;
        }
        try
        {
            IsBusy = true;
            List<List<string>> table = new List<List<string>>
            {
                new List<string> { unitEvent.EveTitle },
                new List<string> { AppResources.Bringing, AppResources.Member }
            };
            List<UnitEventNeed> needs = await jalsaLorService.GetUnitEventNeeds(unitEvent.EveId);
            if (needs == null)
            {
                return;
            }
            foreach (UnitEventNeed need in needs)
            {
                table.Add(new List<string>
                {
                    need.UenTitle,
                    need.UenMemId > 0 ? await jalsaLorService.GetMemberName(need.UenMemId) : string.Empty
                });
            }
            await Shell.Current.CurrentPage.ShowPopupAsync(new PopupPage(table));
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "ShowBring");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Who is covering: each shift and the member covering it
    /// </summary>
    [RelayCommand]
    private async Task ShowCovering(UnitEvent unitEvent)
    {
        if (unitEvent == null)
        {
            return;
        }
        try
        {
            IsBusy = true;
            List<List<string>> table = new List<List<string>>
            {
                new List<string> { unitEvent.EveTitle },
                new List<string> { AppResources.Covering, AppResources.Member }
            };
            List<UnitEventShift> shifts = await jalsaLorService.GetUnitEventShifts(unitEvent.EveId);
            if (shifts == null)
            {
                return;
            }
            foreach (UnitEventShift shift in shifts)
            {
                table.Add(new List<string>
                {
                    shift.UesTitle,
                    shift.UesMemId > 0 ? await jalsaLorService.GetMemberName(shift.UesMemId) : string.Empty
                });
            }
            await Shell.Current.CurrentPage.ShowPopupAsync(new PopupPage(table));
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "ShowCovering");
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
        try
        {
            var name = await jalsaLorService.GetMemberName(memId);

            await Shell.Current.DisplayAlert(AppResources.LastUpdated, name, AppResources.OK);
        }
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "ShowLastUpdateUser");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(), AppResources.OK);
        }
    }

    /// <summary>
    /// A chat master deletes the event, once asked to confirm; the calendar then reloads
    /// </summary>
    [RelayCommand]
    private async Task DeleteEvent()
    {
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
