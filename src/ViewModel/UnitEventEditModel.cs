/*
 * A view model for a page that edits an existing unit event or creates a new one, with lists of
 * items to bring ("needs") and shifts to cover. The event arrives through navigation query
 * parameters, and on first appearance its needs and shifts are loaded from the service into
 * display lists. Additions and deletions are held only in those display lists until SaveEventEdit.
 * That method validates the picked dates, saves the event, then inserts or deletes the child rows,
 * can create a group, and pops back. The Sort methods derive the visible-only lists the page binds
 * to from DisplayNeeds and DisplayShifts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Models;
using Color = Microsoft.Maui.Graphics.Color;
using Group = JalsaLor.Models.Group;

namespace JalsaLor.Maui.ViewModel;

[QueryProperty(nameof(UnitEvent), nameof(UnitEvent))]
[QueryProperty(nameof(UnitEventNeed), nameof(UnitEventNeed))]
[QueryProperty(nameof(UnitEventShift), nameof(UnitEventShift))]
public partial class UnitEventEditModel : BaseViewModel
{
    /// <summary>
    /// The event being edited, set by navigation through the QueryProperty attribute; an EveId
    /// above zero marks an existing event, anything else a new one.
    /// </summary>
    [ObservableProperty]
    private UnitEvent _unitEvent;

    [ObservableProperty]
    private ObservableCollection<UnitEventNeed> _unitEventNeed;
    [ObservableProperty]
    private ObservableCollection<UnitEventShift> _unitEventShift;

    /// <summary>
    /// Every need and shift on the page, including ones the user has hidden; hidden entries stay
    /// here so that SaveEventEdit can delete their rows.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<DisplayNeed> _displayNeeds;
    [ObservableProperty]
    private ObservableCollection<DisplayShift> _displayShifts;

    /// <summary>
    /// The visible subsets of the two lists above, rebuilt by SortDisplayNeeds and
    /// SortDisplayShifts; these are what the page lists.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<DisplayNeed> _displayVisibleNeeds;
    [ObservableProperty]
    private ObservableCollection<DisplayShift> _displayVisibleShifts;


    /// <summary>
    /// Date-picker values; SaveEventEdit keeps only the date part of each and adds the matching
    /// time below. DateTime.MinValue counts as "not picked" for the cutoff and the reminders.
    /// </summary>
    [ObservableProperty] public DateTime modelWhenDate;
    [ObservableProperty] public DateTime modelEndDate;

    [ObservableProperty] public DateTime modelCutoffDate;

    [ObservableProperty] public DateTime modelReminder1Date;
    [ObservableProperty] public DateTime modelReminder2Date;
    [ObservableProperty] public DateTime modelReminder3Date;


    /// <summary>
    /// Time-picker values; only their hours and minutes are used, so seconds are dropped when they
    /// are combined with the dates.
    /// </summary>
    [ObservableProperty] public TimeSpan modelWhenTime;
    [ObservableProperty] public TimeSpan modelEndTime;

    [ObservableProperty] public TimeSpan modelCutoffTime;

    [ObservableProperty] public TimeSpan modelReminder1Time;
    [ObservableProperty] public TimeSpan modelReminder2Time;
    [ObservableProperty] public TimeSpan modelReminder3Time;

    /// <summary>
    /// Raw text typed for new needs or shifts, with several items separated by ';'; cleared once
    /// the items are added.
    /// </summary>
    [ObservableProperty] public string newEventNeeds;
    [ObservableProperty] public string newEventShifts;

    /// <summary>
    /// When true, SaveEventEdit also inserts a group tied to the saved event.
    /// </summary>
    [ObservableProperty] public bool createGroup;


    /// <summary>
    /// Compared with "Yes" to decide whether a signup cutoff is saved.
    /// </summary>
    public string Cutoff;
    /// <summary>
    /// Compared with "None", "2" and "3" to decide how many reminder slots are read from the
    /// pickers; any other value that is not "None" saves reminder 1 only.
    /// </summary>
    public string Reminders;

    /// <summary>
    /// Cleared after the first Appearing so that later appearances do not rebuild the lists from
    /// the server and discard unsaved additions and deletions.
    /// </summary>
    private bool _firstPass = true;

    public Info MyInfo { get; }

    private JalsaLorService jalsaLorService;

    /// <summary>
    /// The service and the Info are kept for the lifetime of the model; isCM is worked out once
    /// here from the info.
    /// </summary>
    public UnitEventEditModel(JalsaLorService jalsaLorService, Info info)
    {
        this.jalsaLorService = jalsaLorService;
        this.MyInfo = info;
        isCM = Shared.IsChatMaster(info);
    }

    [ObservableProperty]
    public bool isCM;


    /// <summary>
    /// If first pass, build the needs and shifts displays.
    /// </summary>
    [RelayCommand]
    private void Appearing()
    {
        #region Try/Catch
        try
        #endregion
        {
            // A later appearance, for example after returning from another page, keeps the display
            // lists as the user left them.
            if (!_firstPass)
            {
                return;
            }

            // Both build methods are async void, so they return at their first await and the lists
            // are filled when the service answers.
            BuildInitialNeedsDisplay();
            BuildInitialShiftsDisplay();

            _firstPass = false;
        }
        #region Catch and finally
        catch (Exception exception)
        {
            Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(),
                AppResources.OK);
        }
        #endregion
    }

    /// <summary>
    /// Update event table
    /// </summary>
    /// <returns></returns>
    [RelayCommand]
    private async Task SaveEventEdit()
    {
        #region Try/Catch
        try
        #endregion
        {
            // The event is always tied to the current member's unit, whatever unit it had when it
            // arrived.
            UnitEvent.EveUniId = MyInfo!.MyMemberData.MyUnit.UniId;

            // a field left blank comes back from the server as null
            UnitEvent.EveTitle = UnitEvent.EveTitle?.Trim() ?? string.Empty;
            UnitEvent.EveWhere = UnitEvent.EveWhere?.Trim() ?? string.Empty;
            UnitEvent.EveMeetAt = UnitEvent.EveMeetAt?.Trim() ?? string.Empty;
            UnitEvent.EveDescription = UnitEvent.EveDescription?.Trim() ?? string.Empty;

            // Concatenate the date and time picker results together to get the date and time
            UnitEvent.EveWhenDateTime = ModelWhenDate.Date.AddHours(ModelWhenTime.Hours).AddMinutes(ModelWhenTime.Minutes);
            // For example, an end date with a 17:45 time becomes midnight of that date plus 17
            // hours plus 45 minutes. The start and end stay in their original kind, while cutoff
            // and reminders below are converted to universal time.
            UnitEvent.EveEndDateTime = ModelEndDate.Date.AddHours(ModelEndTime.Hours).AddMinutes(ModelEndTime.Minutes);

            // The cutoff is saved only when it is switched on and a date was picked; otherwise it
            // is cleared so that an old cutoff does not remain.
            if (Cutoff == "Yes" && ModelCutoffDate != DateTime.MinValue)
            {
                UnitEvent.EveCutoffDateTime = ModelCutoffDate.Date.AddHours(ModelCutoffTime.Hours)
                    .AddMinutes(ModelCutoffTime.Minutes).ToUniversalTime();
            }
            else
            {
                UnitEvent.EveCutoffDateTime = null;
            }

            // Reminder slot 1 is read for any setting but "None"; slot 2 only for "2" or "3"; slot
            // 3 only for "3". A slot that is not read, or has no picked date, is set to null.
            if (Reminders != "None" && ModelReminder1Date != DateTime.MinValue)
            {
                UnitEvent.EveReminderDateTime1 = ModelReminder1Date.Date.AddHours(ModelReminder1Time.Hours)
                    .AddMinutes(ModelReminder1Time.Minutes).ToUniversalTime();
            }
            else
            {
                UnitEvent.EveReminderDateTime1 = null;
            }

            if ((Reminders == "2" || Reminders == "3") &&
                ModelReminder2Date != DateTime.MinValue)
            {
                UnitEvent.EveReminderDateTime2 = ModelReminder2Date.Date.AddHours(ModelReminder2Time.Hours)
                    .AddMinutes(ModelReminder2Time.Minutes).ToUniversalTime();
            }
            else
            {
                UnitEvent.EveReminderDateTime2 = null;
            }

            if (Reminders == "3" && ModelReminder3Date != DateTime.MinValue)
            {
                UnitEvent.EveReminderDateTime3 = ModelReminder3Date.Date.AddHours(ModelReminder3Time.Hours)
                    .AddMinutes(ModelReminder3Time.Minutes).ToUniversalTime();
            }
            else
            {
                UnitEvent.EveReminderDateTime3 = null;
            }

            // For convenience if three is set and two is not, move three into two
            if (UnitEvent.EveReminderDateTime3 != null && UnitEvent.EveReminderDateTime2 == null)
            {
                UnitEvent.EveReminderDateTime2 = UnitEvent.EveReminderDateTime3;
                UnitEvent.EveReminderDateTime3 = null;
            }

            // For convenience if two is set and one is not, move two into one
            if (UnitEvent.EveReminderDateTime2 != null && UnitEvent.EveReminderDateTime1 == null)
            {
                UnitEvent.EveReminderDateTime1 = UnitEvent.EveReminderDateTime2;
                UnitEvent.EveReminderDateTime2 = null;
            }

            // For convenience if three is set and two is not, move three into two
            if (UnitEvent.EveReminderDateTime3 != null && UnitEvent.EveReminderDateTime2 == null)
            {
                // The third pass is needed after the second one. With slots 1 empty, 2 set and 3
                // set, pass one does nothing, pass two moves 2 into 1, and this pass moves 3 into
                // the freed 2. With only slot 3 set, passes one and two carry it down to slot 1
                // and this pass finds nothing to do. In every case the set reminders end up packed
                // from slot 1.
                UnitEvent.EveReminderDateTime2 = UnitEvent.EveReminderDateTime3;
                UnitEvent.EveReminderDateTime3 = null;
            }

            // Each failing check overwrites this message, so only the last failing check in this
            // sequence is shown. A blank title therefore wins over every other error.
            var errorMessage = string.Empty;  // Data validation

            // After compaction the reminders must strictly increase from slot 1 to slot 3; two
            // equal times are rejected.
            if ((UnitEvent.EveReminderDateTime3 != null && UnitEvent.EveReminderDateTime3 <=
                 UnitEvent.EveReminderDateTime2) ||
                (UnitEvent.EveReminderDateTime2 != null && UnitEvent.EveReminderDateTime2 <=
                 UnitEvent.EveReminderDateTime1))
            {
                errorMessage = AppResources.RemindersMustBeInOrder;
            }

            // The cutoff is already universal, so the start is converted before comparing; a
            // cutoff exactly at the start is allowed.
            if (UnitEvent.EveCutoffDateTime != null && UnitEvent.EveCutoffDateTime > UnitEvent.EveWhenDateTime.ToUniversalTime())
            {
                errorMessage = AppResources.SignupDeadlineMustBeBeforeEvent;
            }

            // An end equal to the start passes; only an end strictly before the start is rejected.
            if (UnitEvent.EveEndDateTime < UnitEvent.EveWhenDateTime)
            {
                errorMessage = AppResources.EventEndMustBeAfterEventStart;
            }

            if (UnitEvent.EveReminderDateTime1 != null && UnitEvent.EveReminderDateTime1 > UnitEvent.EveWhenDateTime.ToUniversalTime())
            {
                errorMessage = AppResources.RemindersMustBeBeforeEvent;
            }

            if (UnitEvent.EveReminderDateTime2 != null && UnitEvent.EveReminderDateTime2 > UnitEvent.EveWhenDateTime.ToUniversalTime())
            {
                errorMessage = AppResources.RemindersMustBeBeforeEvent;
            }

            if (UnitEvent.EveReminderDateTime3 != null && UnitEvent.EveReminderDateTime3 > UnitEvent.EveWhenDateTime.ToUniversalTime())
            {
                errorMessage = AppResources.RemindersMustBeBeforeEvent;
            }

            // This compares the unconverted start with local now; it is checked for new and
            // existing events alike.
            if (UnitEvent.EveWhenDateTime < DateTime.Now)
            {
                errorMessage = AppResources.EventCannotBeInThePast;
            }

            if (UnitEvent.EveTitle == string.Empty)
            {
                errorMessage = AppResources.TitleCannotBeBlank;
            }

            // Nothing is saved and the page stays open, so the user can correct the fields and
            // save again.
            if (errorMessage != string.Empty)
            {
                await Shell.Current.DisplayAlert(AppResources.EventError, errorMessage, AppResources.OK);
                return;
            }


            // Taken before the save, so it reflects whether the event already existed when the
            // page opened.
            var doublePop = UnitEvent.EveId > 0;   // If we started with an existing event we have to double pop; if
            // we make a new one we don't.

            var saved = false;
            // The event row is written before any need, shift or group row, and those rows take
            // their event id from UnitEvent.EveId.
            if (UnitEvent.EveId > 0)
            {
                saved = await UnitEvent.Update();
            }
            else
            {
                saved = await UnitEvent.Insert();
            }

            // On failure nothing else is saved and the page stays open, showing the error the
            // event object reports.
            if (!saved)
            {
                await Shell.Current.DisplayAlert(AppResources.EventError, UnitEvent.ErrorMessage,
                    AppResources.OK);
                return;
            }

            // Loop thru display (i.e. modified) needs, updating database as necessary. If we need to delete, the only
            // difference between a new need and an existing one is that we need the UenId.
            foreach (var dn in DisplayNeeds)
            {
                // A hidden entry means the user deleted it. A fresh need object is given only the
                // id and is fetched first, and a delete runs only when that fetch reports success.
                if (dn.IsVisible == false)
                {
                    var uen = await Info.NewUnitEventNeed(MyInfo);
                    uen.UenId = dn.UenId;
                    if (await uen!.Fetch())
                    {
                        await uen.Delete();
                    }

                    continue;
                }


                // If UenId==-1 this is a new need, so just need to insert a new row.
                if (dn.UenId <= 0) // New need
                {
                    // A new visible need is inserted unassigned, with member id 0. Visible needs
                    // that already have an id are not written again.
                    var uen = await Info.NewUnitEventNeed(MyInfo);
                    uen.UenEveId = UnitEvent.EveId;

                    uen.UenTitle = dn.Title;

                    // An insert failure is shown and the loop goes on, so the other needs are
                    // still saved.
                    uen.UenMemId = 0;
                    if (!await uen.Insert())
                    {
                        await Shell.Current.DisplayAlert(AppResources.ApplicationError, uen.ErrorMessage,
                            AppResources.OK);
                    }
                }
            }


            // Same thing for shifts
            foreach (var ds in DisplayShifts)
            {
                // Shifts follow the same rules as needs: hidden entries are fetched and deleted,
                // new visible ones are inserted unassigned, and existing visible ones are left as
                // they are.
                if (ds.IsVisible == false)
                {
                    var ues = await Info.NewUnitEventShift(MyInfo);
                    ues.UesId = ds.UesId;
                    if (await ues!.Fetch())
                    {
                        await ues.Delete();
                    }

                    continue;
                }

                if (ds.UesId <= 0) // New shift
                {
                    var ues = await Info.NewUnitEventShift(MyInfo);
                    ues.UesEveId = UnitEvent.EveId;

                    ues.UesTitle = ds.Title;

                    ues.UesMemId = 0;
                    if (!await ues.Insert())
                    {
                        await Shell.Current.DisplayAlert(AppResources.ApplicationError, ues.ErrorMessage,
                            AppResources.OK);
                    }
                }
            }

            // The group is created after the event and its children are saved. A failure here is
            // reported but does not stop the navigation below.
            if (CreateGroup)
            {
                var group = await Info.NewGroup(MyInfo);

                // The name is the start formatted as a short month and day, then ": ", then the
                // title. For example, a five-character date, ": " and a 30-character title make 37
                // characters, which are cut to the first 30.
                group.GroName = UnitEvent.EveWhenDateTime.ToString("MMM d") + ": " + UnitEvent.EveTitle;
                if (group.GroName.Length > 30)
                {
                    group.GroName = group.GroName.Substring(0, 30);
                }

                group.GroEveId = UnitEvent.EveId;

                group.GroUniId = UnitEvent.EveUniId;

                if (!await group.Insert())
                {
                    await Shell.Current.DisplayAlert(AppResources.ApplicationError, group.ErrorMessage,
                        AppResources.OK);
                }
                else
                {
                    await Shell.Current.DisplayAlert(AppResources.YouthProtectionRule,
                        AppResources.AddAdultsToTheGroup,
                        AppResources.OK);
                }
            }


            // Both branches reset EditedEvent to -1 before popping; an existing event pops two
            // pages, a new one pops one.
            if (doublePop)
            {
                    MyInfo.MyMemberData.EditedEvent = -1; // Invalidate the stored EditedEvent so when we pop to
                    // Events we don't try to re-enter it.

                    await Shell.Current.Navigation.PopAsync(true);
                    await Shell.Current.Navigation.PopAsync(true);
            }
            else
            {
                    MyInfo.MyMemberData.EditedEvent = -1; // Invalidate the stored EditedEvent so when we pop to
                    // Events we don't try to re-enter it.

                    await Shell.Current.Navigation.PopAsync(true);
            }
        }
        #region Catch
        catch (Exception exception)
        {
            // The message is logged to the server and the full exception text is shown to the
            // user; whatever was saved before the exception stays saved.
            jalsaLorService.LogToServer(exception.Message, "SaveEventEdit");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(),
                AppResources.OK);
        }
        #endregion
    }


    /// <summary>
    /// Clean up and go back
    /// </summary>
    /// <returns></returns>
    [RelayCommand]
    private async Task CancelEventEdit()
    {
            // Unlike a save, which stores -1, cancelling stores the event id so that the events
            // page reopens this event. For a new event that is its unsaved id.
            MyInfo.MyMemberData.EditedEvent = UnitEvent.EveId;  // This will cause eventsModel to come back to 
            // this existing event

            await Shell.Current.Navigation.PopAsync(true);
            if (UnitEvent.EveId > 0)    // as in SaveEventEdit: a new event came from the calendar, so one pop
            {
                await Shell.Current.Navigation.PopAsync(true);
            }
    }


    /// <summary>
    /// Add need(s) listed in Entry to the display list
    /// </summary>
    /// <returns></returns>
    [RelayCommand]
    public async Task AddNewNeeds()
    {
        #region Try/Catch
        try
        #endregion
        {
            // Null means nothing was typed since the last add. The list it adds to must already
            // exist, which the first Appearing arranges.
            if (NewEventNeeds == null)
            {
                return;
            }

            // Split up items
            var newEventNeedsList = NewEventNeeds.Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();

            // Clearing the bound text empties the entry once its items are taken.
            NewEventNeeds = null;

            // Create new displayneeds
            foreach (var item in newEventNeedsList)
            {
                // Each piece becomes its own need: for example "Chairs; Cooler;;Tarp" gives
                // "Chairs", "Cooler" and "Tarp", because the empty piece between the two
                // semicolons is dropped and the others are trimmed.
                var displayNeed = new DisplayNeed();
                displayNeed.Title = item.Trim();
                displayNeed.SignedUpFor = false;
                // -1 marks the need as new; SaveEventEdit inserts any visible need whose id is
                // zero or less.
                displayNeed.UenId = -1; // Indictor that need is new
                displayNeed.MemId = 0;
                // The name is the key DeleteBring matches on. For a new need it is the title
                // followed by -1, for example "Chairs-1", so two new needs with the same title
                // share a name.
                displayNeed.UenName = displayNeed.Title + displayNeed.UenId;

                displayNeed.IsVisible = true;

                DisplayNeeds.Add(displayNeed);
            }

            SortDisplayNeeds();
        }
        #region Catch
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "AddNewNeeds");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(),
                AppResources.OK);
        }
        #endregion
    }


    /// <summary>
    /// Add shift(s) listed in Entry to the display list
    /// </summary>
    /// <returns></returns>
    [RelayCommand]
    public async Task AddNewShifts()
    {
        #region Try/Catch
        try
        #endregion
        {
            // Shifts are added the same way as needs: split on ';', drop empty pieces, trim, and
            // mark each new shift with id -1.
            if (NewEventShifts == null)
            {
                return;
            }

            // Split up items
            var newEventShiftsList = NewEventShifts.Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();

            NewEventShifts = null;

            // Create new displayshifts
            foreach (var item in newEventShiftsList)
            {
                var displayShift = new DisplayShift();
                displayShift.Title = item.Trim();
                displayShift.SignedUpFor = false;
                displayShift.UesId = -1; // Indictor that shift is new
                displayShift.MemId = 0;
                // This is the key DeleteCover matches on; for new shifts it is the title followed
                // by -1.
                displayShift.UesName = displayShift.Title + displayShift.UesId;

                displayShift.IsVisible = true;

                DisplayShifts.Add(displayShift);
            }

            SortDisplayShifts();
        }
        #region Catch
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "AddNewShifts");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(),
                AppResources.OK);
        }
        #endregion
    }

    /// <summary>
    /// Looks up the member's name from the id the page passes and shows it in an alert.
    /// </summary>
    [RelayCommand]
    public async Task ShowBring(int memId)
    {
        #region Try/Catch
        try
        #endregion
        {
            var name = await jalsaLorService.GetMemberName(memId);

            await Shell.Current.DisplayAlert(AppResources.Member, name, AppResources.OK);
        }
        #region Catch
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "ShowBring");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(),
                AppResources.OK);
        }
        #endregion
    }


    /// <summary>
    /// Does the same as ShowBring, for a member on a shift.
    /// </summary>
    [RelayCommand]
    public async Task ShowCover(int memId)
    {
        #region Try/Catch
        try
        #endregion
        {
            var name = await jalsaLorService.GetMemberName(memId);

            await Shell.Current.DisplayAlert(AppResources.Member, name, AppResources.OK);
        }
        #region Catch
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "ShowCover");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(),
                AppResources.OK);
        }
        #endregion
    }


    /// <summary>
    /// Hides a need instead of removing it, so SaveEventEdit can still find its id and delete the
    /// row.
    /// </summary>
    [RelayCommand]
    public async Task DeleteBring(string uenName)
    {
        #region Try/Catch
        try
        #endregion
        {
            var newList = new ObservableCollection<DisplayNeed>();

            foreach (var displayNeed in DisplayNeeds)
            {
                // Only the first entry with a matching name is hidden: the name is then blanked so
                // that no later entry can match. This matters when two new needs share a title,
                // since both names end in -1.
                if (displayNeed.UenName == uenName)
                {
                    displayNeed.IsVisible = false;
                    uenName = string.Empty;
                }

                newList.Add(displayNeed);
            }

            // The list is rebuilt into a new collection and then sorted, so every binding receives
            // a new list and refreshes.
            DisplayNeeds = newList;

            SortDisplayNeeds();
        }
        #region Catch
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "DeleteBring");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(),
                AppResources.OK);
        }
        #endregion
    }


    /// <summary>
    /// Works the same way as DeleteBring, for shifts.
    /// </summary>
    [RelayCommand]
    public async Task DeleteCover(string uesName)
    {
        #region Try/Catch
        try
        #endregion
        {
            var newList = new ObservableCollection<DisplayShift>();

            foreach (var displayShift in DisplayShifts)
            {
                if (displayShift.UesName == uesName)
                {
                    displayShift.IsVisible = false;
                    // Blanking the name after the first match hides only one of several shifts
                    // that share a name.
                    uesName = string.Empty;
                }

                newList.Add(displayShift);
            }

            DisplayShifts = newList;

            SortDisplayShifts();
        }
        #region Catch
        catch (Exception exception)
        {
            jalsaLorService.LogToServer(exception.Message, "DeleteCover");
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, exception.ToString(),
                AppResources.OK);
        }
        #endregion
    }

    /// <summary>
    /// Replaces DisplayNeeds with the event's saved needs, all of them visible. A new event is
    /// queried with its own EveId.
    /// </summary>
    private async void BuildInitialNeedsDisplay()
    {
        // A null result from the service is treated as an empty list, so the page shows no needs
        // instead of failing.
        var unitEventNeedList = await jalsaLorService.GetUnitEventNeeds(UnitEvent.EveId) ?? new List<UnitEventNeed>();

        DisplayNeeds = new ObservableCollection<DisplayNeed>();

        foreach (var unitEventNeed in unitEventNeedList)
        {
            var displayNeed = new DisplayNeed();

            displayNeed.Title = unitEventNeed.UenTitle;
            // A member id above zero counts as signed up.
            displayNeed.SignedUpFor = unitEventNeed.UenMemId > 0;
            displayNeed.UenId = unitEventNeed.UenId;
            displayNeed.MemId = unitEventNeed.UenMemId;

            // The title followed by the id; for example, need 42 titled "Chairs" is named
            // "Chairs42".
            displayNeed.UenName = displayNeed.Title + displayNeed.UenId;
            displayNeed.IsVisible = true;

            DisplayNeeds.Add(displayNeed);
        }

        SortDisplayNeeds();
    }

    /// <summary>
    /// Sort visible ones to top, then set the display ones accordingly
    /// </summary>
    public void SortDisplayNeeds()
    {
        // This is a stable partition: visible entries keep their relative order at the front, and
        // hidden ones follow in their own order.
        var displayNeeds = new ObservableCollection<DisplayNeed>();

        foreach (var displayNeed in DisplayNeeds)
        {
            if (displayNeed.IsVisible)
            {
                displayNeeds.Add(displayNeed);
            }
        }
        foreach (var displayNeed in DisplayNeeds)
        {
            if (!displayNeed.IsVisible)
            {
                displayNeeds.Add(displayNeed);
            }
        }

        // The list is replaced rather than reordered in place, which raises the property change
        // for bindings.
        DisplayNeeds = displayNeeds;

        var displayVisibleNeeds = new ObservableCollection<DisplayNeed>();

        foreach (var displayNeed in DisplayNeeds)
        {
            if (displayNeed.IsVisible)
            {
                displayVisibleNeeds.Add(displayNeed);
            }
        }

        // The visible list is taken from the front of the partitioned list and always holds a new
        // collection.
        DisplayVisibleNeeds = displayVisibleNeeds;
    }


    /// <summary>
    /// Replaces DisplayShifts with the event's saved shifts, just as the needs are built, with a
    /// null service result treated as empty.
    /// </summary>
    private async void BuildInitialShiftsDisplay()
    {
        // A null result from the service gives an empty list instead of an exception.
        var unitEventShiftList = await jalsaLorService.GetUnitEventShifts(UnitEvent.EveId) ?? new List<UnitEventShift>();

        DisplayShifts = new ObservableCollection<DisplayShift>();

        foreach (var unitEventShift in unitEventShiftList)
        {
            var displayShift = new DisplayShift();

            displayShift.Title = unitEventShift.UesTitle;
            displayShift.SignedUpFor = unitEventShift.UesMemId > 0;
            displayShift.UesId = unitEventShift.UesId;
            displayShift.MemId = unitEventShift.UesMemId;

            displayShift.UesName = displayShift.Title + displayShift.UesId;
            displayShift.IsVisible = true;

            DisplayShifts.Add(displayShift);
        }

        SortDisplayShifts();
    }

    /// <summary>
    /// Sort visible ones to top, then set the display ones accordingly
    /// </summary>
    public void SortDisplayShifts()
    {
        // Visible shifts go first and hidden ones after, each group keeping its original order.
        var displayShifts = new ObservableCollection<DisplayShift>();

        foreach (var displayShift in DisplayShifts)
        {
            if (displayShift.IsVisible)
            {
                displayShifts.Add(displayShift);
            }
        }
        foreach (var displayShift in DisplayShifts)
        {
            if (!displayShift.IsVisible)
            {
                displayShifts.Add(displayShift);
            }
        }

        // Replacing the collection notifies bindings; DisplayVisibleShifts is then built from the
        // reordered list.
        DisplayShifts = displayShifts;

        var displayVisibleShifts = new ObservableCollection<DisplayShift>();

        foreach (var displayShift in DisplayShifts)
        {
            if (displayShift.IsVisible)
            {
                displayVisibleShifts.Add(displayShift);
            }
        }

        // Holds only the visible shifts, in the same order as the front of DisplayShifts.
        DisplayVisibleShifts = displayVisibleShifts;
    }
}
