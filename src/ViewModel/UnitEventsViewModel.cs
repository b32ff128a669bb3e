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
/// The calendar: the unit's events, upcoming ones first; with the filter on only those not yet over
/// </summary>
public partial class UnitEventsViewModel : BaseViewModel
{
    public ObservableCollection<UnitEvent> UnitEvents { get; } = new();

    /// <summary>
    /// Chat masters may add events
    /// </summary>
    [ObservableProperty]
    private bool _isEsCM;

    private readonly JalsaLorService _jalsaLorService;
    private readonly Info _info;

    // all the unit's events as the server gave them last; the filter picks from these
    private List<UnitEvent> _allEvents = new();

    // the page starts with the filter on: upcoming events only
    private bool _filterOn = true;

    public UnitEventsViewModel(JalsaLorService jalsaLorService, Info info)
    {
        Title = AppResources.UnitEvents;
        _jalsaLorService = jalsaLorService;
        _info = info;
    }

    /// <summary>
    /// Load the unit's events from the server; then open the event that Info.MyMemberData.EditedEvent names
    /// (set by a notification click or by EventEdit's Cancel)
    /// </summary>
    [RelayCommand]
    public async Task GetUnitEventsAsync()
    {
        // A call made while a load or an opening is under way is dropped, together with its
        // OpenEditedEvent.
        if (IsBusy)
        {
            return;
        }
        try
        {
            IsBusy = true;
            List<UnitEvent> unitEvents = await _jalsaLorService.GetUnitEvents();
            // A null result keeps the previous events and leaves the list as it is.
            if (unitEvents != null)
            {
                _allEvents = unitEvents;
                ShowEvents();
            }
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message, "GetUnitEventsAsync");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.Message, AppResources.OK);
        }
        finally
        {
            IsBusy = false;
            // This is reset even on failure, so the pull-to-refresh spinner always stops.
            IsRefreshing = false;
        }
        // This runs after the finally block so that IsBusy is already false; GoToDetails returns
        // at once while IsBusy is set. It also runs when the load failed, and then it searches the
        // events of the previous load.
        await OpenEditedEvent();
    }

    /// <summary>
    /// Upcoming events only
    /// </summary>
    public async Task FilterOn()
    {
        _filterOn = true;
        ShowEvents();
        await Task.CompletedTask;
    }

    /// <summary>
    /// All events, upcoming ones first
    /// </summary>
    public async Task FilterOff()
    {
        _filterOn = false;
        ShowEvents();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Upcoming events (not yet over) soonest first; with the filter off the past ones follow, latest first
    /// </summary>
    private void ShowEvents()
    {
        // One clock reading serves both lists, so each event lands in exactly one of them. Two
        // readings could drop or repeat an event that ends between them.
        DateTime now = DateTime.Now;
        // An event counts as upcoming until its end. For example, one running from 10:00 to 12:00
        // still shows at 11:00.
        List<UnitEvent> shown = _allEvents
            .Where(e => e.EveEndDateTime >= now)
            .OrderBy(e => e.EveWhenDateTime)
            .ToList();
        if (!_filterOn)
        {
            shown.AddRange(_allEvents
                .Where(e => e.EveEndDateTime < now)
                .OrderByDescending(e => e.EveWhenDateTime));
        }
        // UnitEvents has no setter, so it is refilled in place and the bound view follows through
        // the collection's change notifications.
        UnitEvents.Clear();
        foreach (UnitEvent unitEvent in shown)
        {
            UnitEvents.Add(unitEvent);
        }
    }

    /// <summary>
    /// If an event is to be shown (EditedEvent > 0), open it once
    /// </summary>
    private async Task OpenEditedEvent()
    {
        int eveId = _info.MyMemberData.EditedEvent;
        if (eveId <= 0)
        {
            return;
        }
        // The id is cleared before the lookup, so the event opens at most once, even when it is
        // not found or the navigation fails. A later refresh won't open it again.
        _info.MyMemberData.EditedEvent = 0;
        UnitEvent unitEvent = _allEvents.FirstOrDefault(e => e.EveId == eveId);
        if (unitEvent == null)
        {
            await Shell.Current.DisplayAlert(AppResources.UnitEvents, AppResources.EventNoLongerOnFile, AppResources.OK);
            return;
        }
        await GoToDetails(unitEvent);
    }

    /// <summary>
    /// Open the event with what its page shows at once: its needs and shifts, the member's RSVP and the
    /// family members the member may RSVP for
    /// </summary>
    [RelayCommand]
    private async Task GoToDetails(UnitEvent unitEvent)
    {
        if (unitEvent == null || IsBusy)
        {
            return;
        }
        try
        {
            IsBusy = true;
            // A null from the service becomes an empty collection, so the page always receives
            // one.
            List<UnitEventNeed> needs = await _jalsaLorService.GetUnitEventNeeds(unitEvent.EveId) ?? new List<UnitEventNeed>();
            List<UnitEventShift> shifts = await _jalsaLorService.GetUnitEventShifts(unitEvent.EveId) ?? new List<UnitEventShift>();
            UnitEventParticipant participant = await _jalsaLorService.GetUnitEventParticipant(unitEvent.EveId, _info.MyMemberData.MyMember.MemId);
            List<MemName> rsvpFor = await _jalsaLorService.GetFamilyMembersForRsvp();

            var parameters = new Dictionary<string, object>
            {
                { "UnitEvent", unitEvent },
                { "UnitEventNeed", new ObservableCollection<UnitEventNeed>(needs) },
                { "UnitEventShift", new ObservableCollection<UnitEventShift>(shifts) },
                { "MemName", rsvpFor }
            };
            if (participant != null)    // no RSVP yet: the page starts with none
            {
                parameters.Add("UnitEventParticipant", participant);
            }
            await Shell.Current.GoToAsync(nameof(EventPage), true, parameters);
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message, "GoToDetails");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.Message, AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// A chat master adds an event: EventEdit on a new one
    /// </summary>
    [RelayCommand]
    private async Task NewEvent()
    {
        // Only chat masters get past this, and only while nothing else is busy.
        if (!IsEsCM || IsBusy)
        {
            return;
        }
        try
        {
            UnitEvent unitEvent = await Info.NewUnitEvent(_info);
            unitEvent.EveUniId = _info.MyMemberData.MyUnit.UniId;
            // The text fields start as empty strings, whatever Info.NewUnitEvent left in them.
            unitEvent.EveTitle = string.Empty;
            unitEvent.EveWhere = string.Empty;
            unitEvent.EveMeetAt = string.Empty;
            unitEvent.EveDescription = string.Empty;

            await Shell.Current.GoToAsync(nameof(EventEdit), true, new Dictionary<string, object>
            {
                { "UnitEvent", unitEvent },
                { "UnitEventNeed", new ObservableCollection<UnitEventNeed>() },
                { "UnitEventShift", new ObservableCollection<UnitEventShift>() }
            });
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message, "NewEvent");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.Message, AppResources.OK);
        }
    }
}
